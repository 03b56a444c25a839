/*
 * Drives HTMLTableDestination through a Host helper that holds the component with its stub
 * metadata, input and variables, attaches upstream columns, finds a custom property by name and
 * runs rows through to the rendered HTML. The tests cover the four custom properties and their
 * defaults, upgrades from older metadata versions, each validation outcome, column selection as
 * upstream columns change, and the rendering of headers, colour rows, encoded text, NULLs and each
 * non-string data type. Row counting across several buffers and the embedded icon named by the
 * component's attribute are checked last.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;

using Microsoft.SqlServer.Dts.Pipeline;
using Microsoft.SqlServer.Dts.Pipeline.Wrapper;
using Microsoft.SqlServer.Dts.Runtime.Wrapper;
using Xunit;

namespace ZalnoVia.SSIS.Tests
{
    public class HTMLTableDestinationTests
    {
        /// <summary>
        /// Every expected rendering starts with this opening tag, so the tests that compare whole
        /// output build on it.
        /// </summary>
        private const string TABLE_START = "<TABLE BORDER=\"1\">";

        /// <summary>
        /// Three upstream columns with lineage IDs 1 to 3: a DT_WSTR and a DT_STR, which may both
        /// serve as a colour column, and a DT_I4, which may not.
        /// </summary>
        private static Host AttachedHost()
        {
            Host host = new Host();
            host.Attach(new VirtualInputColumn("Name", DataType.DT_WSTR, 1),
                new VirtualInputColumn("Qty", DataType.DT_I4, 2),
                new VirtualInputColumn("Colour", DataType.DT_STR, 3));
            return host;
        }

        /// <summary>
        /// One header cell per column name and one row per input row, the integer written as plain
        /// digits; the two rows give User::RowCount 2.
        /// </summary>
        [Fact]
        public void RendersRowsIntoTheTableAndRowCountVariables()
        {
            Host host = new Host();
            host.Attach(new VirtualInputColumn("Name", DataType.DT_WSTR, 1), new VirtualInputColumn("Qty", DataType.DT_I4, 2));
            Assert.Equal(DTSValidationStatus.VS_ISVALID, host.Component.Validate());

            string html = host.Run(new object[] { "Ann", 3 }, new object[] { "Bob", 5 });

            Assert.Equal(TABLE_START + "<TR><TH>Name</TH><TH>Qty</TH></TR><TR><TD>Ann</TD><TD>3</TD></TR><TR><TD>Bob</TD><TD>5</TD></TR></TABLE>", html);
            Assert.Equal(2, host.Variables["User::RowCount"]);
        }

        /// <summary>
        /// Other tests read properties straight after new Host(), so this call runs on a component
        /// that already offers them, and the counts show it leaves exactly four properties and one
        /// input rather than adding duplicates.
        /// </summary>
        [Fact]
        public void ProvideComponentPropertiesAddsEachPropertyOnceWithItsDefault()
        {
            Host host = new Host();
            host.Component.ProvideComponentProperties();

            Assert.Equal(4, host.MetaData.CustomPropertyCollection.Count);
            Assert.Equal("", host.Property("Output Variable").Value);
            Assert.Equal(DTSCustomPropertyExpressionType.CPET_NOTIFY, host.Property("Output Variable").ExpressionType);
            Assert.Equal("", host.Property("Row Colour Column Name").Value);
            Assert.Equal(DTSCustomPropertyExpressionType.CPET_NONE, host.Property("Row Colour Column Name").ExpressionType);
            Assert.Equal(true, host.Property("Replace Newline With Break").Value);
            Assert.Equal(DTSCustomPropertyExpressionType.CPET_NOTIFY, host.Property("Replace Newline With Break").ExpressionType);
            Assert.Equal("", host.Property("Row Count Variable").Value);
            Assert.Equal(DTSCustomPropertyExpressionType.CPET_NOTIFY, host.Property("Row Count Variable").ExpressionType);
            IDTSInput100 input = Assert.Single(host.MetaData.InputCollection);
            Assert.Equal("Input", input.Name);
            Assert.True(input.HasSideEffects);
            Assert.True(host.MetaData.UsesDispositions);
        }

        /// <summary>
        /// Each block fakes an older layout by removing properties, then checks that PerformUpgrade
        /// adds back only what that version lacked, keeps values already set, and leaves the
        /// metadata at version 2.
        /// </summary>
        [Fact]
        public void PerformUpgradeAddsWhatEachOlderVersionLacks()
        {
            // Version 0 held only the output variable, on an input without side effects.
            Host host = new Host();
            Remove(host, "Row Colour Column Name", "Replace Newline With Break", "Row Count Variable");
            host.Input.HasSideEffects = false;
            host.MetaData.Version = 0;
            // Version 0 goes from one property to four, keeps User::HtmlTable in the output
            // variable and gets HasSideEffects back.
            host.Component.PerformUpgrade(0);
            Assert.Equal(4, host.MetaData.CustomPropertyCollection.Count);
            Assert.Equal("User::HtmlTable", host.Property("Output Variable").Value);
            Assert.Equal(true, host.Property("Replace Newline With Break").Value);
            Assert.Equal("", host.Property("Row Count Variable").Value);
            Assert.True(host.Input.HasSideEffects);
            Assert.Equal(2, host.MetaData.Version);

            // Version 1 lacked only the row count variable, which comes back empty.
            host = new Host();
            Remove(host, "Row Count Variable");
            host.MetaData.Version = 1;
            host.Component.PerformUpgrade(1);
            Assert.Equal(4, host.MetaData.CustomPropertyCollection.Count);
            Assert.Equal("", host.Property("Row Count Variable").Value);
            Assert.Equal(2, host.MetaData.Version);

            // At the current version 2 nothing is added, so the removed property stays missing and
            // three remain.
            host = new Host();
            Remove(host, "Row Count Variable");
            host.MetaData.Version = 2;
            host.Component.PerformUpgrade(2);
            Assert.Equal(3, host.MetaData.CustomPropertyCollection.Count);
        }

        [Fact]
        public void ValidatePassesAGoodSettingAndLeavesOutWhatIsNotSet()
        {
            Host host = new Host();
            host.Property("Row Colour Column Name").Value = "Colour";
            // Without an attached input the colour column is not looked for yet.
            Assert.Equal(DTSValidationStatus.VS_ISVALID, host.Component.Validate());

            // An empty row count variable is not looked up, so leaving it unset fires no error.
            host = AttachedHost();
            host.Property("Row Colour Column Name").Value = "Colour";
            host.Property("Row Count Variable").Value = "";
            Assert.Equal(DTSValidationStatus.VS_ISVALID, host.Component.Validate());
            // Both string types are taken as a colour column.
            host.Property("Row Colour Column Name").Value = "Name";
            Assert.Equal(DTSValidationStatus.VS_ISVALID, host.Component.Validate());
            Assert.Empty(host.MetaData.Errors);
        }

        /// <summary>
        /// Each broken value gives VS_ISBROKEN and exactly one error with the given text; Qty fails
        /// because DT_I4 is neither string type.
        /// </summary>
        [Theory]
        [InlineData("Output Variable", "User::Missing", "Output Variable 'User::Missing' can not be found.")]
        [InlineData("Row Colour Column Name", "Missing", "Row colour column 'Missing' can not be found.")]
        [InlineData("Row Colour Column Name", "Qty", "Row colour column 'Qty' isn't a DT_WSTR or DT_STR type.")]
        [InlineData("Row Count Variable", "User::Missing", "Row count variable 'User::Missing' can not be found.")]
        public void ValidateReportsABrokenSetting(string property, string value, string error)
        {
            Host host = AttachedHost();
            host.Property(property).Value = value;

            Assert.Equal(DTSValidationStatus.VS_ISBROKEN, host.Component.Validate());
            Assert.Equal(new[] { error }, host.MetaData.Errors);
        }

        /// <summary>
        /// Removing one required property makes the metadata corrupt rather than broken, with one
        /// error naming that property.
        /// </summary>
        [Theory]
        [InlineData("Output Variable", "Output Variable property does not exist.")]
        [InlineData("Replace Newline With Break", "Replace newline with break property does not exist.")]
        [InlineData("Row Count Variable", "Row count variable property does not exist.")]
        public void ValidateReportsAMissingPropertyAsCorrupt(string property, string error)
        {
            Host host = new Host();
            Remove(host, property);

            Assert.Equal(DTSValidationStatus.VS_ISCORRUPT, host.Component.Validate());
            Assert.Equal(new[] { error }, host.MetaData.Errors);
        }

        [Fact]
        public void ValidateLeavesAStaleInputColumnToTheBase()
        {
            Host host = AttachedHost();
            // Re-attaching with only lineage 1 leaves Qty and Colour stale; the empty Errors show
            // that no error is fired for the broken output variable once the stale columns are
            // found.
            host.Input.AttachPath(new VirtualInputColumn("Name", DataType.DT_WSTR, 1));
            host.Property("Output Variable").Value = "User::Missing";

            Assert.Equal(DTSValidationStatus.VS_NEEDSNEWMETADATA, host.Component.Validate());
            Assert.Empty(host.MetaData.Errors);
        }

        [Fact]
        public void ColumnsAreSelectedReadOnlyAndFollowUpstreamChanges()
        {
            Host host = AttachedHost();
            // Attaching selects each upstream column read-only, in lineage order.
            Assert.Equal(new[] { 1, 2, 3 }, host.Input.InputColumnCollection.Select(column => column.LineageID));
            Assert.All(host.Input.InputColumnCollection, column => Assert.Equal(DTSUsageType.UT_READONLY, column.UsageType));

            // Assert.Throws passes only for an exception of exactly type Exception, so a derived
            // exception type would fail this check.
            Assert.Throws<Exception>(() => host.Component.SetUsageType(host.Input.ID, host.Input.GetVirtualInput(), 1, DTSUsageType.UT_READWRITE));

            host.Input.AttachPath(new VirtualInputColumn("Name", DataType.DT_WSTR, 1),
                new VirtualInputColumn("Qty", DataType.DT_I4, 2),
                new VirtualInputColumn("Added", DataType.DT_I8, 4));
            // Lineage 3 is gone upstream and is dropped, lineage 4 is appended under its upstream
            // name, and 1 and 2 stay in place.
            host.Component.ReinitializeMetaData();
            Assert.Equal(new[] { 1, 2, 4 }, host.Input.InputColumnCollection.Select(column => column.LineageID));
            Assert.Equal("Added", host.Input.InputColumnCollection[2].Name);

            // Two stale columns side by side are both removed.
            host.Input.AttachPath(new VirtualInputColumn("Name", DataType.DT_WSTR, 1));
            // After lineage 2 is removed from index 1, lineage 4 moves into index 1, which a
            // forward loop over the live collection has already passed.
            host.Component.ReinitializeMetaData();
            Assert.Equal(new[] { 1 }, host.Input.InputColumnCollection.Select(column => column.LineageID));
        }

        [Fact]
        public void ColourColumnSetsTheRowColourAndIsLeftOutOfTheCells()
        {
            Host host = new Host();
            host.Property("Row Colour Column Name").Value = "Colour";
            // The colour column is left out of the header and the cells; its value FF0000 becomes
            // BGCOLOR="#FF0000" on that row.
            host.Attach(new VirtualInputColumn("Name", DataType.DT_WSTR, 1), new VirtualInputColumn("Colour", DataType.DT_STR, 2));

            // A NULL colour leaves the row uncoloured.
            Assert.Equal(TABLE_START + "<TR><TH>Name</TH></TR><TR BGCOLOR=\"#FF0000\"><TD>Ann</TD></TR><TR><TD>Bob</TD></TR></TABLE>",
                host.Run(new object[] { "Ann", "FF0000" }, new object[] { "Bob", null }));
        }

        [Fact]
        public void TextIsEncodedWithNewlinesAsBreaksUnlessSwitchedOffAndNullIsAnEmptyCell()
        {
            Host host = new Host();
            host.Attach(new VirtualInputColumn("A<B", DataType.DT_WSTR, 1), new VirtualInputColumn("N", DataType.DT_I4, 2));

            // The header A<B and the cell text are HTML-encoded, the newline becomes <br />, and
            // the NULL integer becomes an empty cell.
            Assert.Equal(TABLE_START + "<TR><TH>A&lt;B</TH><TH>N</TH></TR><TR><TD>x &amp; y<br />z</TD><TD></TD></TR></TABLE>", host.Run(new object[] { "x & y\nz", null }));

            // With the switch off the newline is written as it is, while the ampersand is still
            // encoded.
            host.Property("Replace Newline With Break").Value = false;
            Assert.Contains("<TD>x &amp; y\nz</TD>", host.Run(new object[] { "x & y\nz", null }));
        }

        [Fact]
        public void EachDataTypeIsWrittenInItsOwnFormat()
        {
            // Pins the current thread's culture so that number and date text do not depend on the
            // machine running the tests.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            Guid guid = Guid.Parse("0f8fad5b-d9cb-469f-a165-70867728950e");
            (DataType Type, object Value, string Cell)[] values =
            {
                (DataType.DT_BOOL, true, "true"),
                (DataType.DT_BOOL, false, "false"),
                (DataType.DT_CY, 12.5m, "12.5"),
                (DataType.DT_DECIMAL, 1.25m, "1.25"),
                (DataType.DT_FILETIME, new DateTime(2021, 3, 5, 14, 30, 0, 250), "2021-03-05 14:30:00.250"),
                (DataType.DT_NUMERIC, -3.5m, "-3.5"),
                (DataType.DT_DBDATE, new DateTime(2021, 3, 5), "2021-03-05"),
                (DataType.DT_DATE, new DateTime(2021, 3, 5, 14, 30, 0), "2021-03-05"),
                (DataType.DT_DBTIMESTAMP, new DateTime(2021, 3, 5, 14, 30, 0, 250), "2021-03-05 14:30:00.250"),
                (DataType.DT_GUID, guid, guid.ToString()),
                (DataType.DT_I1, (sbyte)-1, "-1"),
                (DataType.DT_I2, (short)-2, "-2"),
                (DataType.DT_I4, -4, "-4"),
                (DataType.DT_I8, -8L, "-8"),
                (DataType.DT_R4, 1.5f, "1.5"),
                (DataType.DT_R8, 2.25, "2.25"),
                (DataType.DT_UI1, (byte)1, "1"),
                (DataType.DT_UI2, (ushort)2, "2"),
                (DataType.DT_UI4, 4u, "4"),
                (DataType.DT_UI8, 8ul, "8")
            };
            Host host = new Host();
            host.Attach(values.Select((value, i) => new VirtualInputColumn("C" + i, value.Type, i + 1)).ToArray());

            string html = host.Run(values.Select(value => value.Value).ToArray());

            // Only the last row is compared, since the header holds the names C0 to C19; DT_DATE
            // with 14:30 keeps only 2021-03-05, while DT_DBTIMESTAMP and DT_FILETIME add the time
            // with milliseconds, as in 14:30:00.250.
            Assert.EndsWith("<TR>" + string.Concat(values.Select(value => "<TD>" + value.Cell + "</TD>")) + "</TR></TABLE>", html);
        }

        [Fact]
        public void RowCountIsTheTotalOfAllBuffersAndOnlyWrittenWhenNamed()
        {
            Host host = new Host();
            host.Attach(new VirtualInputColumn("Name", DataType.DT_WSTR, 1));
            host.Component.PreExecute();
            // Buffers of two rows and one row give a total of 3 at PostExecute; the progress
            // message asserted below belongs to the second, one-row buffer.
            host.Component.ProcessInput(host.Input.ID, new PipelineBuffer(new[] { new object[] { "Ann" }, new object[] { "Bob" } }));
            host.Component.ProcessInput(host.Input.ID, new PipelineBuffer(new[] { new object[] { "Cy" } }));
            // A null buffer throws ArgumentNullException and adds nothing, as the total is still 3
            // afterwards.
            Assert.Throws<ArgumentNullException>(() => host.Component.ProcessInput(host.Input.ID, null));
            host.Component.PostExecute();
            Assert.Equal(3, host.Variables["User::RowCount"]);
            Assert.Contains("1 rows in buffer processed.", host.MetaData.ProgressMessages);

            // With the row count variable cleared, a further run leaves User::RowCount at the 3
            // from before.
            host.Property("Row Count Variable").Value = "";
            Assert.Contains("<TD>Dee</TD>", host.Run(new object[] { "Dee" }));
            Assert.Equal(3, host.Variables["User::RowCount"]);
        }

        [Fact]
        public void IconResourceIsAnEmbeddedIcon()
        {
            DtsPipelineComponentAttribute attribute = (DtsPipelineComponentAttribute)
                Attribute.GetCustomAttribute(typeof(HTMLTableDestination), typeof(DtsPipelineComponentAttribute));

            // The resource name comes from the component's DtsPipelineComponentAttribute, so the
            // attribute and the embedded file's name must stay in step.
            using (Stream icon = typeof(HTMLTableDestination).Assembly.GetManifestResourceStream(attribute.IconResource))
            {
                Assert.NotNull(icon);
                byte[] header = new byte[4];
                // ReadExactly throws when the stream holds fewer than four bytes, so a truncated
                // resource fails here.
                icon.ReadExactly(header, 0, 4);
                // An icon file begins with a zero reserved word and a little-endian type word of
                // 1, which read as these four bytes.
                Assert.Equal(new byte[] { 0, 0, 1, 0 }, header);
            }
        }

        /// <summary>
        /// Removes each named property by its ID, which the tests use to imitate older or damaged
        /// metadata.
        /// </summary>
        private static void Remove(Host host, params string[] properties)
        {
            foreach (string property in properties)
            {
                host.MetaData.CustomPropertyCollection.RemoveObjectByID(host.Property(property).ID);
            }
        }
    }
}
