// Stand-in for SSIS's data flow object model (Microsoft.SqlServer.Dts.Pipeline): the component's
// base class, its attribute and the row buffer, so the component builds and runs here. It is not
// the engine; a host (the example or a test) creates these classes and calls the component.
using System;
using System.Collections.Generic;
using System.Globalization;

using Microsoft.SqlServer.Dts.Pipeline.Wrapper;
using Microsoft.SqlServer.Dts.Runtime.Wrapper;

namespace Microsoft.SqlServer.Dts.Pipeline
{
    public enum ComponentType
    {
        DestinationAdapter
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class DtsPipelineComponentAttribute : Attribute
    {
        public string DisplayName { get; set; }
        public int CurrentVersion { get; set; }
        public ComponentType ComponentType { get; set; }
        public string IconResource { get; set; }
    }

    public class PipelineComponent
    {
        // The host sets these before it calls the component.
        public ComponentMetaData ComponentMetaData { get; set; }
        public VariableDispenser VariableDispenser { get; set; }
        public BufferManager BufferManager { get; set; }

        public virtual void ProvideComponentProperties()
        {
        }

        public virtual void PerformUpgrade(int pipelineVersion)
        {
        }

        public virtual DTSValidationStatus Validate()
        {
            if (!ComponentMetaData.AreInputColumnsValid)
            {
                return DTSValidationStatus.VS_NEEDSNEWMETADATA;
            }

            return DTSValidationStatus.VS_ISVALID;
        }

        public virtual void ReinitializeMetaData()
        {
        }

        /// <summary>
        /// Here this only adds or updates a column: the stub's DTSUsageType has no UT_IGNORED, so
        /// the case in which the real base class removes a column set to UT_IGNORED cannot arise.
        /// </summary>
        public virtual IDTSInputColumn100 SetUsageType(int inputID, IDTSVirtualInput100 virtualInput, int lineageID, DTSUsageType usageType)
        {
            IDTSInput100 input = ComponentMetaData.InputCollection.GetObjectByID(inputID);
            IDTSInputColumn100 result = null;

            foreach (IDTSInputColumn100 column in input.InputColumnCollection)
            {
                if (column.LineageID == lineageID)
                {
                    result = column;
                }
            }

            // A column not selected yet takes the upstream column's name and type.
            if (result == null)
            {
                IDTSVirtualInputColumn100 virtualColumn = virtualInput.VirtualInputColumnCollection.GetVirtualInputColumnByLineageID(lineageID);
                InputColumn newColumn = (InputColumn)input.InputColumnCollection.New();
                newColumn.Name = virtualColumn.Name;
                newColumn.DataType = virtualColumn.DataType;
                newColumn.LineageID = lineageID;
                result = newColumn;
            }

            result.UsageType = usageType;
            return result;
        }

        public virtual void OnInputPathAttached(int inputID)
        {
        }

        public virtual void PreExecute()
        {
        }

        public virtual void ProcessInput(int inputID, PipelineBuffer buffer)
        {
        }

        public virtual void PostExecute()
        {
        }

        public void RemoveAllInputsOutputsAndCustomProperties()
        {
            ComponentMetaData.InputCollection.Clear();
            ComponentMetaData.CustomPropertyCollection.Clear();
        }
    }

    // Rows of values in the input's buffer order, filled by the host. A null or DBNull value is
    // NULL, and like the host's buffer a getter throws on it; the getters convert what is stored,
    // so the host may hand text.
    public class PipelineBuffer
    {
        private readonly List<object[]> _rows;
        private int _current = -1;

        public PipelineBuffer(IEnumerable<object[]> rows)
        {
            _rows = new List<object[]>(rows);
        }

        public bool NextRow()
        {
            if (_current < _rows.Count)
            {
                _current++;
            }

            return _current < _rows.Count;
        }

        public bool IsNull(int columnIndex)
        {
            return _rows[_current][columnIndex] == null || _rows[_current][columnIndex] is DBNull;
        }

        public bool GetBoolean(int columnIndex)
        {
            return Convert.ToBoolean(Value(columnIndex), CultureInfo.InvariantCulture);
        }

        public decimal GetDecimal(int columnIndex)
        {
            return Convert.ToDecimal(Value(columnIndex), CultureInfo.InvariantCulture);
        }

        public DateTime GetDate(int columnIndex)
        {
            return GetDateTime(columnIndex);
        }

        public DateTime GetDateTime(int columnIndex)
        {
            return Convert.ToDateTime(Value(columnIndex), CultureInfo.InvariantCulture);
        }

        public Guid GetGuid(int columnIndex)
        {
            string text = Value(columnIndex) as string;
            return text != null ? Guid.Parse(text) : (Guid)Value(columnIndex);
        }

        public sbyte GetSByte(int columnIndex)
        {
            return Convert.ToSByte(Value(columnIndex), CultureInfo.InvariantCulture);
        }

        public short GetInt16(int columnIndex)
        {
            return Convert.ToInt16(Value(columnIndex), CultureInfo.InvariantCulture);
        }

        public int GetInt32(int columnIndex)
        {
            return Convert.ToInt32(Value(columnIndex), CultureInfo.InvariantCulture);
        }

        public long GetInt64(int columnIndex)
        {
            return Convert.ToInt64(Value(columnIndex), CultureInfo.InvariantCulture);
        }

        public float GetSingle(int columnIndex)
        {
            return Convert.ToSingle(Value(columnIndex), CultureInfo.InvariantCulture);
        }

        public double GetDouble(int columnIndex)
        {
            return Convert.ToDouble(Value(columnIndex), CultureInfo.InvariantCulture);
        }

        public string GetString(int columnIndex)
        {
            return Convert.ToString(Value(columnIndex), CultureInfo.InvariantCulture);
        }

        public byte GetByte(int columnIndex)
        {
            return Convert.ToByte(Value(columnIndex), CultureInfo.InvariantCulture);
        }

        public ushort GetUInt16(int columnIndex)
        {
            return Convert.ToUInt16(Value(columnIndex), CultureInfo.InvariantCulture);
        }

        public uint GetUInt32(int columnIndex)
        {
            return Convert.ToUInt32(Value(columnIndex), CultureInfo.InvariantCulture);
        }

        public ulong GetUInt64(int columnIndex)
        {
            return Convert.ToUInt64(Value(columnIndex), CultureInfo.InvariantCulture);
        }

        private object Value(int columnIndex)
        {
            if (IsNull(columnIndex))
            {
                throw new InvalidOperationException("Column " + columnIndex + " is NULL.");
            }

            return _rows[_current][columnIndex];
        }
    }
}
