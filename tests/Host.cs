/*
 * Wires an HTMLTableDestination to in-memory metadata, a variable dispenser and a buffer manager
 * so tests can drive it as the pipeline engine would. The constructor declares both variables and
 * names them in the component's properties. Attach connects columns to the first input. Run then
 * pushes rows through PreExecute, ProcessInput and PostExecute before reading the HTML variable
 * back.
 */
using System.Linq;

using Microsoft.SqlServer.Dts.Pipeline;
using Microsoft.SqlServer.Dts.Pipeline.Wrapper;
using Microsoft.SqlServer.Dts.Runtime.Wrapper;

namespace ZalnoVia.SSIS.Tests
{
    // Plays the engine's part: one added component with its variables and buffer manager, its
    // output and row count variables set.
    internal class Host
    {
        public readonly ComponentMetaData MetaData = new ComponentMetaData();
        public readonly VariableDispenser Variables = new VariableDispenser();
        public readonly HTMLTableDestination Component = new HTMLTableDestination();

        public Host()
        {
            Variables.Declare("User::HtmlTable", "");
            Variables.Declare("User::RowCount", 0);
            Component.ComponentMetaData = MetaData;
            Component.VariableDispenser = Variables;
            Component.BufferManager = new BufferManager(MetaData);
            // Must run before the Property calls below, because those properties only exist once
            // this call has filled the collection; Single throws if a name is missing or repeated.
            Component.ProvideComponentProperties();
            Property("Output Variable").Value = "User::HtmlTable";
            Property("Row Count Variable").Value = "User::RowCount";
        }

        public Input Input
        {
            // Assumes ProvideComponentProperties created at least one input, and uses only the
            // first.
            get { return (Input)MetaData.InputCollection[0]; }
        }

        public IDTSCustomProperty100 Property(string name)
        {
            return MetaData.CustomPropertyCollection.Single(property => property.Name == name);
        }

        public void Attach(params VirtualInputColumn[] columns)
        {
            Input.AttachPath(columns);
            Component.OnInputPathAttached(Input.ID);
        }

        // Runs the component over one buffer and gives the HTML it wrote.
        public string Run(params object[][] rows)
        {
            Component.PreExecute();
            Component.ProcessInput(Input.ID, new PipelineBuffer(rows));
            Component.PostExecute();
            // The variable is read only after PostExecute, the last step of the run.
            return (string)Variables["User::HtmlTable"];
        }
    }
}
