// Stand-in for SSIS's data flow object model (Microsoft.SqlServer.Dts.Runtime.Wrapper): the data
// types and the package variables that the host declares and reads back. It is not the engine.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.SqlServer.Dts.Runtime.Wrapper
{
    /// <summary>
    /// Members are numbered in declaration order here, unlike SSIS, where the values follow OLE DB
    /// type codes such as 3 for DT_I4 and 130 for DT_WSTR, and types like DT_BYTES, DT_TEXT and
    /// DT_NTEXT are absent.
    /// </summary>
    public enum DataType
    {
        DT_BOOL,
        DT_CY,
        DT_DATE,
        DT_DBDATE,
        DT_DBTIMESTAMP,
        DT_DECIMAL,
        DT_FILETIME,
        DT_GUID,
        DT_I1,
        DT_I2,
        DT_I4,
        DT_I8,
        DT_NUMERIC,
        DT_R4,
        DT_R8,
        DT_STR,
        DT_UI1,
        DT_UI2,
        DT_UI4,
        DT_UI8,
        DT_WSTR
    }

    public interface IDTSVariable100
    {
        string QualifiedName { get; }
        object Value { get; set; }
    }

    public interface IDTSVariables100 : IEnumerable<IDTSVariable100>
    {
        void Unlock();
    }

    public class Variable : IDTSVariable100
    {
        internal Variable(string qualifiedName, object value)
        {
            QualifiedName = qualifiedName;
            Value = value;
        }

        public string QualifiedName { get; private set; }
        public object Value { get; set; }
        internal bool Locked { get; set; }
    }

    public class Variables : IDTSVariables100
    {
        private readonly List<Variable> _variables;

        internal Variables(List<Variable> variables)
        {
            _variables = variables;
        }

        public void Unlock()
        {
            foreach (Variable variable in _variables)
            {
                variable.Locked = false;
            }
        }

        public IEnumerator<IDTSVariable100> GetEnumerator()
        {
            return _variables.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    // Variables by qualified name, such as User::HtmlTable.
    public class VariableDispenser
    {
        private readonly Dictionary<string, Variable> _variables = new Dictionary<string, Variable>();
        private List<Variable> _lockedForWrite = new List<Variable>();

        public void Declare(string qualifiedName, object value)
        {
            _variables[qualifiedName] = new Variable(qualifiedName, value);
        }

        public object this[string qualifiedName]
        {
            get { return _variables[qualifiedName].Value; }
        }

        public bool Contains(string variable)
        {
            return _variables.ContainsKey(variable);
        }

        // A variable stays locked until the collection that GetVariables hands out is unlocked.
        public void LockForWrite(string variable)
        {
            Variable found = _variables[variable];
            if (found.Locked)
            {
                throw new InvalidOperationException("Variable " + variable + " is already locked.");
            }

            found.Locked = true;
            _lockedForWrite.Add(found);
        }

        public void GetVariables(out IDTSVariables100 variables)
        {
            variables = new Variables(_lockedForWrite);
            _lockedForWrite = new List<Variable>();
        }
    }
}
