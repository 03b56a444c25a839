/*
 * Reads a tab-separated file whose first line declares the columns and whose other lines are rows,
 * wires HTMLTableDestination to stub metadata, variables and a buffer manager, and makes the calls
 * a data flow would make: properties, path, validation, then PreExecute, ProcessInput and
 * PostExecute. It returns 2 on bad usage, 1 with the status and fired errors when validation
 * fails, and 0 after printing progress, row count and HTML.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Microsoft.SqlServer.Dts.Pipeline;
using Microsoft.SqlServer.Dts.Pipeline.Wrapper;
using Microsoft.SqlServer.Dts.Runtime.Wrapper;

namespace ZalnoVia.SSIS.Example
{
    // Plays the data flow engine's part through the stand-in in stubs/: it feeds the rows of a
    // tab-separated file to HTMLTableDestination and prints what the component wrote.
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: dotnet run --project example -- FILE [COLOUR_COLUMN]");
                return 2;
            }

            // The first line names the columns as NAME:TYPE; each column gets its own lineage ID.
            string[] lines = File.ReadAllLines(args[0]);
            // A header such as Name:DT_WSTR<TAB>Qty:DT_I4 gives Name lineage ID 1 and Qty lineage
            // ID 2; each type must spell a DataType member exactly, as Enum.Parse here is
            // case-sensitive and throws otherwise.
            VirtualInputColumn[] columns = lines[0].Split('\t').Select((field, i) =>
                new VirtualInputColumn(field.Split(':')[0], (DataType)Enum.Parse(typeof(DataType), field.Split(':')[1]), i + 1)).ToArray();

            // An empty field is NULL, and the two characters \n stand for a newline.
            List<object[]> rows = lines.Skip(1).Where(line => line != "")
                .Select(line => line.Split('\t').Select(field => field == "" ? null : (object)field.Replace("\\n", "\n")).ToArray())
                .ToList();

            ComponentMetaData metaData = new ComponentMetaData();
            metaData.Name = "HTML Table Destination";
            VariableDispenser variables = new VariableDispenser();
            variables.Declare("User::HtmlTable", "");
            variables.Declare("User::RowCount", 0);

            HTMLTableDestination component = new HTMLTableDestination();
            component.ComponentMetaData = metaData;
            component.VariableDispenser = variables;
            component.BufferManager = new BufferManager(metaData);
            // Must run before SetProperty, which only changes properties already in the collection
            // and silently does nothing for a name it doesn't find.
            component.ProvideComponentProperties();
            SetProperty(metaData, "Output Variable", "User::HtmlTable");
            SetProperty(metaData, "Row Count Variable", "User::RowCount");
            if (args.Length > 1)
            {
                SetProperty(metaData, "Row Colour Column Name", args[1]);
            }

            Input input = (Input)metaData.InputCollection[0];
            // The columns are attached before the component is notified, so the notification sees
            // the file's columns.
            input.AttachPath(columns);
            component.OnInputPathAttached(input.ID);

            DTSValidationStatus status = component.Validate();
            if (status != DTSValidationStatus.VS_ISVALID)
            {
                Console.WriteLine(status);
                foreach (string error in metaData.Errors)
                {
                    Console.WriteLine(error);
                }
                return 1;
            }

            component.PreExecute();
            // All rows go in one buffer; their values are still strings, which the stub buffer's
            // getters convert to each column's type when read.
            component.ProcessInput(input.ID, new PipelineBuffer(rows));
            component.PostExecute();

            foreach (string message in metaData.ProgressMessages)
            {
                Console.WriteLine(message);
            }
            Console.WriteLine("User::RowCount = " + variables["User::RowCount"]);
            Console.WriteLine(variables["User::HtmlTable"]);
            return 0;
        }

        private static void SetProperty(ComponentMetaData metaData, string name, object value)
        {
            foreach (IDTSCustomProperty100 property in metaData.CustomPropertyCollection)
            {
                if (property.Name == name)
                {
                    property.Value = value;
                }
            }
        }
    }
}
