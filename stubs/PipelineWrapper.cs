// Stand-in for SSIS's data flow object model (Microsoft.SqlServer.Dts.Pipeline.Wrapper): the
// component's metadata, inputs, columns, custom properties and buffer manager, each interface with
// one small class behind it that the host creates. It is not the engine.
using System;
using System.Collections;
using System.Collections.Generic;

using Microsoft.SqlServer.Dts.Runtime.Wrapper;

namespace Microsoft.SqlServer.Dts.Pipeline.Wrapper
{
    public enum DTSValidationStatus
    {
        VS_ISVALID,
        VS_ISBROKEN,
        VS_NEEDSNEWMETADATA,
        VS_ISCORRUPT
    }

    /// <summary>
    /// The real enumeration also has UT_IGNORED, which deselects a column; without it this stub
    /// offers no way to deselect one.
    /// </summary>
    public enum DTSUsageType
    {
        UT_READONLY,
        UT_READWRITE
    }

    public enum DTSCustomPropertyExpressionType
    {
        CPET_NONE,
        CPET_NOTIFY
    }

    public interface IDTSObject100
    {
        int ID { get; }
        string Name { get; set; }
    }

    public interface IDTSCustomProperty100 : IDTSObject100
    {
        object Value { get; set; }
        DTSCustomPropertyExpressionType ExpressionType { get; set; }
    }

    public interface IDTSInput100 : IDTSObject100
    {
        bool HasSideEffects { get; set; }
        bool IsAttached { get; }
        int Buffer { get; }
        DTSCollection<IDTSInputColumn100> InputColumnCollection { get; }
        IDTSVirtualInput100 GetVirtualInput();
    }

    public interface IDTSInputColumn100 : IDTSObject100
    {
        DataType DataType { get; }
        int LineageID { get; }
        DTSUsageType UsageType { get; set; }
    }

    public interface IDTSVirtualInput100
    {
        VirtualInputColumnCollection VirtualInputColumnCollection { get; }
    }

    public interface IDTSVirtualInputColumn100
    {
        string Name { get; }
        DataType DataType { get; }
        int LineageID { get; }
    }

    public class ComponentMetaData
    {
        private int _lastID;

        public ComponentMetaData()
        {
            CustomPropertyCollection = new DTSCollection<IDTSCustomProperty100>(() => new CustomProperty(NewID()));
            InputCollection = new DTSCollection<IDTSInput100>(() => new Input(this, NewID()));
            Errors = new List<string>();
            ProgressMessages = new List<string>();
        }

        public string Name { get; set; }
        public int Version { get; set; }
        public bool UsesDispositions { get; set; }
        public DTSCollection<IDTSCustomProperty100> CustomPropertyCollection { get; private set; }
        public DTSCollection<IDTSInput100> InputCollection { get; private set; }

        // What the component fired, in order, for the host to read back.
        public List<string> Errors { get; private set; }
        public List<string> ProgressMessages { get; private set; }

        // False when an input column's lineage ID is no longer among its input's upstream columns.
        public bool AreInputColumnsValid
        {
            get
            {
                foreach (IDTSInput100 input in InputCollection)
                {
                    foreach (IDTSInputColumn100 column in input.InputColumnCollection)
                    {
                        if (input.GetVirtualInput().VirtualInputColumnCollection.GetVirtualInputColumnByLineageID(column.LineageID) == null)
                        {
                            return false;
                        }
                    }
                }

                return true;
            }
        }

        /// <summary>
        /// Keeps only the description and always sets cancel to false, ignoring the code,
        /// subcomponent and help arguments; in SSIS the error is raised as an event to the
        /// runtime's handlers and logging instead.
        /// </summary>
        public void FireError(int errorCode, string subComponent, string description, string helpFile, int helpContext, out bool cancel)
        {
            Errors.Add(description);
            cancel = false;
        }

        public void FireProgress(string progressDescription, int percentComplete, int progressCountLow, int progressCountHigh, string subComponent, ref bool fireAgain)
        {
            ProgressMessages.Add(progressDescription);
        }

        internal int NewID()
        {
            return ++_lastID;
        }
    }

    // Serves the custom properties, the inputs and the input columns. Like the host's collections
    // it enumerates live, by index, so an item removed inside a foreach makes the loop pass over
    // the item that moves into its place.
    public class DTSCollection<T> : IEnumerable<T> where T : IDTSObject100
    {
        private readonly List<T> _items = new List<T>();
        private readonly Func<T> _create;

        internal DTSCollection(Func<T> create)
        {
            _create = create;
        }

        public int Count
        {
            get { return _items.Count; }
        }

        public T this[int index]
        {
            get { return _items[index]; }
        }

        public T New()
        {
            T item = _create();
            _items.Add(item);
            return item;
        }

        public T GetObjectByID(int id)
        {
            return _items.Find(item => item.ID == id);
        }

        public void RemoveObjectByID(int id)
        {
            _items.RemoveAll(item => item.ID == id);
        }

        internal void Clear()
        {
            _items.Clear();
        }

        public IEnumerator<T> GetEnumerator()
        {
            for (int i = 0; i < _items.Count; i++)
            {
                yield return _items[i];
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class CustomProperty : IDTSCustomProperty100
    {
        internal CustomProperty(int id)
        {
            ID = id;
        }

        public int ID { get; private set; }
        public string Name { get; set; }
        public object Value { get; set; }
        public DTSCustomPropertyExpressionType ExpressionType { get; set; }
    }

    public class Input : IDTSInput100
    {
        private readonly VirtualInput _virtualInput = new VirtualInput();

        internal Input(ComponentMetaData metaData, int id)
        {
            ID = id;
            InputColumnCollection = new DTSCollection<IDTSInputColumn100>(() => new InputColumn(metaData.NewID()));
        }

        public int ID { get; private set; }
        public string Name { get; set; }
        public bool HasSideEffects { get; set; }
        public bool IsAttached { get; private set; }
        public DTSCollection<IDTSInputColumn100> InputColumnCollection { get; private set; }

        // Each input has a buffer of its own, named by the input's ID.
        public int Buffer
        {
            get { return ID; }
        }

        public IDTSVirtualInput100 GetVirtualInput()
        {
            return _virtualInput;
        }

        // The host attaches an upstream path, or hands its changed column list, in buffer order.
        public void AttachPath(params VirtualInputColumn[] columns)
        {
            _virtualInput.VirtualInputColumnCollection.Columns = new List<IDTSVirtualInputColumn100>(columns);
            IsAttached = true;
        }
    }

    public class InputColumn : IDTSInputColumn100
    {
        internal InputColumn(int id)
        {
            ID = id;
        }

        public int ID { get; private set; }
        public string Name { get; set; }
        public DataType DataType { get; internal set; }
        public int LineageID { get; internal set; }
        public DTSUsageType UsageType { get; set; }
    }

    public class VirtualInput : IDTSVirtualInput100
    {
        public VirtualInput()
        {
            VirtualInputColumnCollection = new VirtualInputColumnCollection();
        }

        public VirtualInputColumnCollection VirtualInputColumnCollection { get; private set; }
    }

    public class VirtualInputColumnCollection : IEnumerable<IDTSVirtualInputColumn100>
    {
        internal List<IDTSVirtualInputColumn100> Columns = new List<IDTSVirtualInputColumn100>();

        public IDTSVirtualInputColumn100 GetVirtualInputColumnByLineageID(int lineageID)
        {
            return Columns.Find(column => column.LineageID == lineageID);
        }

        public IEnumerator<IDTSVirtualInputColumn100> GetEnumerator()
        {
            return new List<IDTSVirtualInputColumn100>(Columns).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    // One upstream column as the host hands it over.
    public class VirtualInputColumn : IDTSVirtualInputColumn100
    {
        public VirtualInputColumn(string name, DataType dataType, int lineageID)
        {
            Name = name;
            DataType = dataType;
            LineageID = lineageID;
        }

        public string Name { get; private set; }
        public DataType DataType { get; private set; }
        public int LineageID { get; private set; }
    }

    public class BufferManager
    {
        private readonly ComponentMetaData _metaData;

        public BufferManager(ComponentMetaData metaData)
        {
            _metaData = metaData;
        }

        // A buffer's columns are its input's upstream columns in path order; -1 when the lineage
        // ID is not among them.
        public int FindColumnByLineageID(int hBufferType, int lineageID)
        {
            foreach (IDTSInput100 input in _metaData.InputCollection)
            {
                if (input.Buffer == hBufferType)
                {
                    return input.GetVirtualInput().VirtualInputColumnCollection.Columns.FindIndex(column => column.LineageID == lineageID);
                }
            }

            return -1;
        }
    }
}
