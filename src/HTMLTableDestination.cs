/*
 * Collects every row that reaches an SSIS data flow input into one HTML table string and, after
 * the last buffer, writes that string to a package variable and, optionally, the total row count
 * to a second variable. ProvideComponentProperties and PerformUpgrade create the four custom
 * properties and the single input, and Validate checks them against the package's variables and
 * the upstream columns. At run time, PreExecute reads the properties into fields, maps each input
 * column to its buffer index and writes the header row. ProcessInput then appends one table row
 * per buffer row, and PostExecute closes the table and assigns the variables. The StringBuilder
 * and the row counter live from PreExecute to PostExecute, so these three calls must run in that
 * order.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;

using Microsoft.SqlServer.Dts.Pipeline;
using Microsoft.SqlServer.Dts.Pipeline.Wrapper;
using Microsoft.SqlServer.Dts.Runtime.Wrapper;

namespace ZalnoVia.SSIS
{
    /// <summary>
    /// CurrentVersion is read back by reflection in PerformUpgrade, so raising it here is what
    /// triggers the upgrade steps for packages saved at a lower version.
    /// </summary>
    [DtsPipelineComponent(DisplayName = "HTML Table Destination",
        CurrentVersion = 2,
        ComponentType = ComponentType.DestinationAdapter,
        IconResource="ZalnoVia.SSIS.HTMLTableDestination.ico")]
    public class HTMLTableDestination : PipelineComponent
    {
        /// <summary>
        /// The stored custom properties are found by comparing their Name with these strings, so
        /// changing one stops existing packages from finding their saved property.
        /// </summary>
        private const string PROPERTY_NAME_OUTPUT_VARIABLE = "Output Variable";
        private const string PROPERTY_NAME_ROW_COLOUR_COLUMN = "Row Colour Column Name";
        private const string INPUT_NAME = "Input";
        private const string PROPERTY_NAME_REPLACE_NEWLINE_WITH_BREAK = "Replace Newline With Break";
        private const string PROPERTY_NAME_ROW_COUNT_VARIABLE = "Row Count Variable";

        /// <summary>
        /// A per-column snapshot taken in PreExecute, so that ProcessInput can read each value by
        /// buffer index and pick a getter by type without asking the metadata on every row.
        /// </summary>
        private struct ColumnDefinition
        {
            public string Name;
            public DataType Type;
            /// <summary>
            /// Position of the column in the pipeline buffer, found from its lineage ID; it can
            /// differ from the column's position in the input collection.
            /// </summary>
            public int BufferIndex;
        }

        private string _variableName;
        private string _rowColourColumn;
        private string _rowCountVariableName;
        private bool _replaceNewlineWithBreak;
        private int _totalRowsProcessed;
        /// <summary>
        /// Set only when an input column's name equals the row colour column name; otherwise it
        /// keeps its earlier value.
        /// </summary>
        private int _rowColourColumnBufferIndex;
        /// <summary>
        /// Holds the HTML from the opening TABLE tag in PreExecute to the closing tag in
        /// PostExecute, with every buffer's rows in between.
        /// </summary>
        private StringBuilder _outputData;
        List<ColumnDefinition> _columns;

        public HTMLTableDestination()
        {

        }

        /// <summary>
        /// Called when the component is first added to a data flow; it clears all metadata, then
        /// builds the four properties and the one input from scratch.
        /// </summary>
        public override void ProvideComponentProperties()
        {
            base.RemoveAllInputsOutputsAndCustomProperties();

            base.ComponentMetaData.UsesDispositions = true;

            AddOutputVariableProperty();
            AddRowColourColumnProperty();
            AddReplaceNewlineWithBreakProperty();
            AddRowCountVariableProperty();

            // The input is named so that GetInput can find it by name later.
            IDTSInput100 input = base.ComponentMetaData.InputCollection.New();
            input.Name = INPUT_NAME;
            // Marking the input as having side effects keeps the engine from dropping this
            // component from the execution plan, since it has no outputs downstream.
            input.HasSideEffects = true;
        }

        /// <summary>
        /// Brings metadata saved by an older version up to the attribute's CurrentVersion. For
        /// example, a version 1 package skips the first block, gains the row count property and is
        /// stamped 2, while a version 0 package runs both blocks.
        /// </summary>
        public override void PerformUpgrade(int pipelineVersion)
        {
            DtsPipelineComponentAttribute myDTSPipelineComponentAttribute = (DtsPipelineComponentAttribute)
                System.Attribute.GetCustomAttribute(GetType(), typeof(DtsPipelineComponentAttribute), false);
            int currentVersion = myDTSPipelineComponentAttribute.CurrentVersion;

            var componentVersion = base.ComponentMetaData.Version;

            if (currentVersion != componentVersion)
            {
                // Version 0 metadata may lack any of the first three properties, so each one is
                // added only if a lookup by name finds nothing.
                if (componentVersion <= 0)
                {
                    ComponentMetaData.InputCollection[0].HasSideEffects = true;

                    if (GetOutputVariableProperty() == null)
                    {
                        AddOutputVariableProperty();
                    }

                    if (GetRowColourColumnProperty() == null)
                    {
                        AddRowColourColumnProperty();
                    }

                    if (GetReplaceNewlineWithBreakProperty() == null)
                    {
                        AddReplaceNewlineWithBreakProperty();
                    }
                }

                if (componentVersion <= 1)
                {
                    AddRowCountVariableProperty();
                }

                // The version is stamped only after every step has run, so a failed step leaves
                // the old version in place.
                base.ComponentMetaData.Version = currentVersion;
            }
        }

        /// <summary>
        /// Each failed check overwrites status, so when several checks fail the result is that of
        /// the last one, although every failure still fires its own error. All checks are skipped
        /// if the base validation already failed.
        /// </summary>
        public override DTSValidationStatus Validate()
        {
            DTSValidationStatus status = base.Validate();
            bool fireAgain;

            if (status == DTSValidationStatus.VS_ISVALID)
            {
                IDTSCustomProperty100 outputVariableProperty = GetOutputVariableProperty();
                if (outputVariableProperty == null)
                {
                    status = DTSValidationStatus.VS_ISCORRUPT;
                    base.ComponentMetaData.FireError(0, base.ComponentMetaData.Name, "Output Variable property does not exist.", "", 0, out fireAgain);
                }
                else
                {
                    // Check the variable name can be found
                    if (!(base.VariableDispenser.Contains((string)outputVariableProperty.Value)))
                    {
                        status = DTSValidationStatus.VS_ISBROKEN;
                        base.ComponentMetaData.FireError(0, base.ComponentMetaData.Name, "Output Variable '" + (string)outputVariableProperty.Value + "' can not be found.", "", 0, out fireAgain);
                    }
                }

                IDTSCustomProperty100 rowColourColumnProperty = GetRowColourColumnProperty();
                if (rowColourColumnProperty != null)
                {
                    // Check if we're NOT blank (we don't use a row colour)
                    if ((string)rowColourColumnProperty.Value != "")
                    {
                        // Go and find out about our input
                        IDTSInput100 input = GetInput();
                        // Without an attached path there are no upstream columns to compare
                        // against, so the colour column is checked only once the input is
                        // connected.
                        if ((input != null) && (input.IsAttached))
                        {
                            IDTSVirtualInput100 virtualInput = input.GetVirtualInput();
                            IDTSVirtualInputColumn100 column = null;

                            // The loop does not stop at the first match, so with duplicate names
                            // the last matching column is the one checked.
                            foreach (IDTSVirtualInputColumn100 virtualInputColumn in virtualInput.VirtualInputColumnCollection)
                            {
                                if (virtualInputColumn.Name == (string)rowColourColumnProperty.Value)
                                {
                                    column = virtualInputColumn;
                                }
                            }

                            if (column == null)
                            {
                                status = DTSValidationStatus.VS_ISBROKEN;
                                base.ComponentMetaData.FireError(0, base.ComponentMetaData.Name, "Row colour column '" + (string)rowColourColumnProperty.Value + "' can not be found.", "", 0, out fireAgain);
                            }
                            else
                            {
                                // We only accept string input columns
                                if ((column.DataType != DataType.DT_STR) && (column.DataType != DataType.DT_WSTR))
                                {
                                    status = DTSValidationStatus.VS_ISBROKEN;
                                    base.ComponentMetaData.FireError(0, base.ComponentMetaData.Name, "Row colour column '" + (string)rowColourColumnProperty.Value + "' isn't a DT_WSTR or DT_STR type.", "", 0, out fireAgain);
                                }
                            }
                        }
                    }
                }

                IDTSCustomProperty100 replaceNewlineWithBreakProperty = GetReplaceNewlineWithBreakProperty();
                if (replaceNewlineWithBreakProperty == null)
                {
                    status = DTSValidationStatus.VS_ISCORRUPT;
                    base.ComponentMetaData.FireError(0, base.ComponentMetaData.Name, "Replace newline with break property does not exist.", "", 0, out fireAgain);
                }

                IDTSCustomProperty100 rowCountVariableProperty = GetRowCountVariableProperty();
                if (rowCountVariableProperty == null)
                {
                    status = DTSValidationStatus.VS_ISCORRUPT;
                    base.ComponentMetaData.FireError(0, base.ComponentMetaData.Name, "Row count variable property does not exist.", "", 0, out fireAgain);
                }
                else
                {
                    // Make sure there's something there, otherwise we don't care
                    if ((string)rowCountVariableProperty.Value != "")
                    {
                        // Check the variable name will be found
                        if (!(base.VariableDispenser.Contains((string)rowCountVariableProperty.Value)))
                        {
                            status = DTSValidationStatus.VS_ISBROKEN;
                            base.ComponentMetaData.FireError(0, base.ComponentMetaData.Name, "Row count variable '" + (string)rowCountVariableProperty.Value + "' can not be found.", "", 0, out fireAgain);
                        }
                    }
                }
            }

            return status;
        }

        public override void ReinitializeMetaData()
        {
            IDTSInput100 input = base.ComponentMetaData.InputCollection[0];
            IDTSVirtualInput100 virtualInput = input.GetVirtualInput();

            // Input columns whose lineage IDs no longer exist upstream are removed before the
            // remaining upstream columns are selected again. The loop runs over a copy, as a
            // removal inside the collection's own enumeration would pass over the next column.
            if (!(base.ComponentMetaData.AreInputColumnsValid))
            {
                foreach (IDTSInputColumn100 inputColumn in new List<IDTSInputColumn100>(input.InputColumnCollection))
                {
                    IDTSVirtualInputColumn100 virtualColumn = virtualInput.VirtualInputColumnCollection.GetVirtualInputColumnByLineageID(inputColumn.LineageID);
                    if (virtualColumn == null)
                    {
                        input.InputColumnCollection.RemoveObjectByID(inputColumn.ID);
                    }
                }
            }

            foreach (IDTSVirtualInputColumn100 virtualInputColumn in virtualInput.VirtualInputColumnCollection)
            {
                SetUsageType(input.ID, virtualInput, virtualInputColumn.LineageID, DTSUsageType.UT_READONLY);
            }
        }

        /// <summary>
        /// Only read-write usage is refused; read-only and ignored requests pass to the base class,
        /// which adds or removes the input column.
        /// </summary>
        public override IDTSInputColumn100 SetUsageType(int inputID, IDTSVirtualInput100 virtualInput, int lineageID, DTSUsageType usageType)
        {
            if (usageType == DTSUsageType.UT_READWRITE)
            {
                throw new Exception("Columns must be UT_READONLY");
            }

            return base.SetUsageType(inputID, virtualInput, lineageID, usageType);
        }

        /// <summary>
        /// Connecting a path selects every upstream column as read-only, so by default each column
        /// becomes a table column in upstream order.
        /// </summary>
        public override void OnInputPathAttached(int inputID)
        {
            IDTSInput100 input = base.ComponentMetaData.InputCollection.GetObjectByID(inputID);
            IDTSVirtualInput100 virtualInput = input.GetVirtualInput();

            foreach (IDTSVirtualInputColumn100 virtualColumn in virtualInput.VirtualInputColumnCollection)
            {
                SetUsageType(inputID, virtualInput, virtualColumn.LineageID, DTSUsageType.UT_READONLY);
            }
        }

        /// <summary>
        /// Runs once before any buffer arrives. It copies the property values into fields, because
        /// ProcessInput and PostExecute read the fields rather than the metadata.
        /// </summary>
        public override void PreExecute()
        {
            int columnMetaCount = 0;
            bool fireAgain = true;

            IDTSCustomProperty100 variableNameProperty = GetOutputVariableProperty();
            _variableName = (string)variableNameProperty.Value;

            IDTSCustomProperty100 rowColourColumnProperty = GetRowColourColumnProperty();
            _rowColourColumn = (string)rowColourColumnProperty.Value;

            IDTSCustomProperty100 replaceNewlineWithBreakProperty = GetReplaceNewlineWithBreakProperty();
            _replaceNewlineWithBreak = (bool)replaceNewlineWithBreakProperty.Value;

            IDTSCustomProperty100 rowCountVariableProperty = GetRowCountVariableProperty();
            _rowCountVariableName = (string)rowCountVariableProperty.Value;

            _columns = new List<ColumnDefinition>();

            IDTSInput100 input = GetInput();
            for (int i = 0; i < input.InputColumnCollection.Count; i++)
            {
                ColumnDefinition newColumn = new ColumnDefinition();
                newColumn.Name = input.InputColumnCollection[i].Name;
                newColumn.Type = input.InputColumnCollection[i].DataType;
                // BufferManager maps the lineage ID to the column's index in the run-time buffer
                // layout, which is only known at execution time.
                newColumn.BufferIndex = BufferManager.FindColumnByLineageID(input.Buffer, input.InputColumnCollection[i].LineageID);

                _columns.Add(newColumn);

                if (newColumn.Name == _rowColourColumn)
                {
                    _rowColourColumnBufferIndex = newColumn.BufferIndex;
                }
            }

            // The count is reset here and then summed over all buffers, so PostExecute sees the
            // total for the whole run.
            _totalRowsProcessed = 0;

            _outputData = new StringBuilder("<TABLE BORDER=\"1\">");
            _outputData.Append("<TR>");
            // The colour column is left out of the header. For example, input columns Name, Amount
            // and Colour with Colour as the row colour column give two TH cells, Name then Amount,
            // and columnMetaCount is 2.
            foreach (ColumnDefinition columnDefinition in _columns)
            {
                if (columnDefinition.Name != _rowColourColumn)
                {
                    _outputData.Append("<TH>");
                    // Column names are HTML-encoded so that characters such as less-than or
                    // ampersand in a name show as text instead of markup.
                    _outputData.Append(WebUtility.HtmlEncode(columnDefinition.Name));
                    _outputData.Append("</TH>");
                    columnMetaCount ++;
                }
            }
            _outputData.Append("</TR>");

            base.ComponentMetaData.FireProgress("Ready to add rows to table with " + columnMetaCount.ToString() + " columns.", 0, 0, 100, base.ComponentMetaData.Name, ref fireAgain);
        }

        /// <summary>
        /// Called once per pipeline buffer, possibly many times per run; each call only appends to
        /// the shared StringBuilder and counters, and nothing is written to variables here.
        /// </summary>
        public override void ProcessInput(int inputID, PipelineBuffer buffer)
        {
            int rowCount = 0;
            bool fireAgain = true;

            // First, check our params
            if (buffer == null)
            {
                throw new ArgumentNullException("buffer");
            }

            // NextRow moves to each row of this buffer in turn and returns false after the last
            // one.
            while (buffer.NextRow())
            {
                // Go through each row
                // Write the start of the table column
                // A NULL colour cannot be read, so that row is written without a colour.
                if ((_rowColourColumn == "") || (buffer.IsNull(_rowColourColumnBufferIndex)))
                {
                    _outputData.Append("<TR>");
                }
                else
                {
                    // The colour column's text is HTML-encoded and placed after a '#', so the
                    // column is expected to hold only the hex digits of the colour.
                    _outputData.Append("<TR BGCOLOR=\"#" + WebUtility.HtmlEncode(buffer.GetString(_rowColourColumnBufferIndex)) + "\">");
                }

                // Cells are written in the order of the input column collection captured in
                // PreExecute, which matches the header order.
                foreach (ColumnDefinition columnDefinition in _columns)
                {
                    // Write the column value out IF it's not the colour one
                    if (columnDefinition.Name != _rowColourColumn)
                    {
                        _outputData.Append("<TD>");
                        // A NULL value, and any data type with no case in the switch below, leaves
                        // the cell empty, as an empty TD pair.
                        if (!(buffer.IsNull(columnDefinition.BufferIndex)))
                        {
                            switch (columnDefinition.Type)
                            {
                                case DataType.DT_BOOL:
                                    if (buffer.GetBoolean(columnDefinition.BufferIndex))
                                    {
                                        _outputData.Append("true");
                                    }
                                    else
                                    {
                                        _outputData.Append("false");
                                    }
                                    break;
                                case DataType.DT_CY:
                                case DataType.DT_DECIMAL:
                                case DataType.DT_NUMERIC:
                                    // Numeric values use the default ToString of the .NET type, so
                                    // the decimal separator and similar formatting follow the
                                    // current culture of the running process.
                                    _outputData.Append(buffer.GetDecimal(columnDefinition.BufferIndex).ToString());
                                    break;
                                case DataType.DT_DBDATE:
                                case DataType.DT_DATE:
                                    // Date-only types are written with no time part, for example
                                    // 2023-04-05 style; the timestamp types below add hours to
                                    // milliseconds.
                                    _outputData.Append(buffer.GetDate(columnDefinition.BufferIndex).ToString("yyyy-MM-dd"));
                                    break;
                                case DataType.DT_DBTIMESTAMP:
                                case DataType.DT_FILETIME:
                                    _outputData.Append(buffer.GetDateTime(columnDefinition.BufferIndex).ToString("yyyy-MM-dd HH:mm:ss.fff"));
                                    break;
                                case DataType.DT_GUID:
                                    _outputData.Append(buffer.GetGuid(columnDefinition.BufferIndex).ToString());
                                    break;
                                case DataType.DT_I1:
                                    _outputData.Append(buffer.GetSByte(columnDefinition.BufferIndex).ToString());
                                    break;
                                case DataType.DT_I2:
                                    _outputData.Append(buffer.GetInt16(columnDefinition.BufferIndex).ToString());
                                    break;
                                case DataType.DT_I4:
                                    _outputData.Append(buffer.GetInt32(columnDefinition.BufferIndex).ToString());
                                    break;
                                case DataType.DT_I8:
                                    _outputData.Append(buffer.GetInt64(columnDefinition.BufferIndex).ToString());
                                    break;
                                case DataType.DT_R4:
                                    _outputData.Append(buffer.GetSingle(columnDefinition.BufferIndex).ToString());
                                    break;
                                case DataType.DT_R8:
                                    _outputData.Append(buffer.GetDouble(columnDefinition.BufferIndex).ToString());
                                    break;
                                case DataType.DT_STR:
                                case DataType.DT_WSTR:
                                    // The text is encoded first and the tag inserted afterwards,
                                    // so the break tag itself is not escaped. For example, x<y
                                    // followed by a newline and z becomes x&lt;y<br />z.
                                    if (_replaceNewlineWithBreak)
                                    {
                                        _outputData.Append(WebUtility.HtmlEncode(buffer.GetString(columnDefinition.BufferIndex)).Replace("\n", "<br />"));
                                    }
                                    else
                                    {
                                        _outputData.Append(WebUtility.HtmlEncode(buffer.GetString(columnDefinition.BufferIndex)));
                                    }
                                    break;
                                case DataType.DT_UI1:
                                    _outputData.Append(buffer.GetByte(columnDefinition.BufferIndex).ToString());
                                    break;
                                case DataType.DT_UI2:
                                    _outputData.Append(buffer.GetUInt16(columnDefinition.BufferIndex).ToString());
                                    break;
                                case DataType.DT_UI4:
                                    _outputData.Append(buffer.GetUInt32(columnDefinition.BufferIndex).ToString());
                                    break;
                                case DataType.DT_UI8:
                                    _outputData.Append(buffer.GetUInt64(columnDefinition.BufferIndex).ToString());
                                    break;
                            }
                        }
                        _outputData.Append("</TD>");
                    }
                }

                _outputData.Append("</TR>");

                rowCount++;
                // rowCount covers only this buffer, for the progress message; _totalRowsProcessed
                // carries across buffers for the row count variable.
                _totalRowsProcessed++;
            }

            base.ComponentMetaData.FireProgress(rowCount.ToString() + " rows in buffer processed.", 0, 0, 100, base.ComponentMetaData.Name, ref fireAgain);
        }

        /// <summary>
        /// Runs once after the last buffer. It closes the table, then writes the finished string
        /// and the total count into the package variables.
        /// </summary>
        public override void PostExecute()
        {
            bool fireAgain = true;
            IDTSVariables100 variables = null;

            // Finish off the table
            _outputData.Append("</TABLE>");

            // Both variables are locked for write before the collection is fetched, and the row
            // count variable only when one was named.
            base.VariableDispenser.LockForWrite(_variableName);
            if (_rowCountVariableName != "")
            {
                base.VariableDispenser.LockForWrite(_rowCountVariableName);
            }
            base.VariableDispenser.GetVariables(out variables);
            try
            {
                foreach (IDTSVariable100 variable in variables)
                {
                    // Matching uses QualifiedName, so a variable is assigned only when the
                    // property holds its qualified name in exactly that form. If no variable
                    // matches, nothing is assigned and no error is raised here.
                    if (variable.QualifiedName == _variableName)
                    {
                        variable.Value = _outputData.ToString();
                    }
                    else if (variable.QualifiedName == _rowCountVariableName)
                    {
                        // The count is stored as a boxed int, so the target variable's type must
                        // accept an Int32 value.
                        variable.Value =_totalRowsProcessed;
                    }
                }
            }
            finally
            {
                // Unlock releases the write locks taken above so other tasks can use the variables,
                // also when an assignment fails.
                variables.Unlock();
            }

            // The length counts characters in the StringBuilder, not bytes, including all tags and
            // encoded entities.
            base.ComponentMetaData.FireProgress(_totalRowsProcessed.ToString() + " total rows processed into " + _outputData.Length.ToString() + " characters worth of HTML table.", 100, 0, 100, base.ComponentMetaData.Name, ref fireAgain);
        }

        /// <summary>
        /// Scans the whole property collection and returns the last property whose name matches, or
        /// null if none does; the three other getters below work the same way.
        /// </summary>
        private IDTSCustomProperty100 GetOutputVariableProperty()
        {
            IDTSCustomProperty100 result = null;

            // Go and find it
            foreach (IDTSCustomProperty100 cp in base.ComponentMetaData.CustomPropertyCollection)
            {
                if (cp.Name == PROPERTY_NAME_OUTPUT_VARIABLE)
                {
                    result = cp;
                }
            }

            return result;
        }

        private void AddOutputVariableProperty()
        {
            IDTSCustomProperty100 outputVariableProperty;

            outputVariableProperty = base.ComponentMetaData.CustomPropertyCollection.New();
            outputVariableProperty.Name = PROPERTY_NAME_OUTPUT_VARIABLE;
            outputVariableProperty.Value = "";
            // CPET_NOTIFY lets a property expression set the variable name, unlike the row colour
            // column property, which uses CPET_NONE.
            outputVariableProperty.ExpressionType = DTSCustomPropertyExpressionType.CPET_NOTIFY;
        }

        private IDTSCustomProperty100 GetRowColourColumnProperty()
        {
            IDTSCustomProperty100 result = null;

            // Go and find it
            foreach (IDTSCustomProperty100 cp in base.ComponentMetaData.CustomPropertyCollection)
            {
                if (cp.Name == PROPERTY_NAME_ROW_COLOUR_COLUMN)
                {
                    result = cp;
                }
            }

            return result;
        }

        private void AddRowColourColumnProperty()
        {
            IDTSCustomProperty100 rowColourColumnProperty;

            rowColourColumnProperty = base.ComponentMetaData.CustomPropertyCollection.New();
            rowColourColumnProperty.Name = PROPERTY_NAME_ROW_COLOUR_COLUMN;
            rowColourColumnProperty.Value = "";
            rowColourColumnProperty.ExpressionType = DTSCustomPropertyExpressionType.CPET_NONE;
        }

        private IDTSCustomProperty100 GetReplaceNewlineWithBreakProperty()
        {
            IDTSCustomProperty100 result = null;

            // Go and find it
            foreach (IDTSCustomProperty100 cp in base.ComponentMetaData.CustomPropertyCollection)
            {
                if (cp.Name == PROPERTY_NAME_REPLACE_NEWLINE_WITH_BREAK)
                {
                    result = cp;
                }
            }

            return result;
        }

        private void AddReplaceNewlineWithBreakProperty()
        {
            IDTSCustomProperty100 replaceNewlineWithBreakProperty;

            replaceNewlineWithBreakProperty = base.ComponentMetaData.CustomPropertyCollection.New();
            replaceNewlineWithBreakProperty.Name = PROPERTY_NAME_REPLACE_NEWLINE_WITH_BREAK;
            // Newline replacement is on by default for new components and for version 0 packages
            // that lacked the property.
            replaceNewlineWithBreakProperty.Value = true;
            replaceNewlineWithBreakProperty.ExpressionType = DTSCustomPropertyExpressionType.CPET_NOTIFY;
        }

        private IDTSCustomProperty100 GetRowCountVariableProperty()
        {
            IDTSCustomProperty100 result = null;

            // Go and find it
            foreach (IDTSCustomProperty100 cp in base.ComponentMetaData.CustomPropertyCollection)
            {
                if (cp.Name == PROPERTY_NAME_ROW_COUNT_VARIABLE)
                {
                    result = cp;
                }
            }

            return result;
        }

        private void AddRowCountVariableProperty()
        {
            IDTSCustomProperty100 rowCountVariableProperty;

            rowCountVariableProperty = base.ComponentMetaData.CustomPropertyCollection.New();
            rowCountVariableProperty.Name = PROPERTY_NAME_ROW_COUNT_VARIABLE;
            // An empty value means no row count variable: Validate skips the check for it and
            // PostExecute does not lock it.
            rowCountVariableProperty.Value = "";
            rowCountVariableProperty.ExpressionType = DTSCustomPropertyExpressionType.CPET_NOTIFY;
        }



        /// <summary>
        /// Returns the input named INPUT_NAME, the last one if several share that name, or null
        /// when none is found, which Validate checks before it uses the result.
        /// </summary>
        private IDTSInput100 GetInput()
        {
            IDTSInput100 result = null;

            // Go and find it
            foreach (IDTSInput100 input in ComponentMetaData.InputCollection)
            {
                if (input.Name == INPUT_NAME)
                {
                    result = input;
                }
            }

            return result;
        }
    }
}
