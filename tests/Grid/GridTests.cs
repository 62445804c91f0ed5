/*
 * Tests the grid container and its controller against a config object that holds a list of rules
 * as a blob. xUnit creates a new instance for each test. The constructor stores two rules through
 * a seed container, so every test starts from alpha:True and beta:False. Most tests then call
 * Show, which opens a container over the blob, keeps it in m_Container and hosts its grid control
 * in a form. Stored reads the blob back through a fresh container to see what was persisted. Cells
 * reads the same Name:On text from the grid's view data, so each step can be checked both in
 * storage and on screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Siemens.Automation.Basics;
using Siemens.Automation.CommonServices;
using Siemens.Automation.UI.Controls.Grid;
using Siemens.Welrator.HwConfiguration.Basics.Basics;
using Siemens.Welrator.HwConfiguration.Basics.Utilities;
using Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.Utilities.Grid;
using Xunit;

namespace Ncm.Utilities.Tests.Grid
{
    /// <summary>
    /// The caller's part: a rule with a name and an on/off switch.
    /// </summary>
    internal sealed class RuleItem : NcmGridItem
    {
        public string Name { get; set; }

        public bool On { get; set; }

        /// <summary>
        /// Writes Name and then On. Deserialize must read them back in exactly this order.
        /// </summary>
        public override void Serialize(BlobCreator creator)
        {
            creator.SerializeString(this.Name);
            creator.SerializeBool(this.On);
        }

        /// <summary>
        /// Reads the two values in the order Serialize wrote them and does not look at the version;
        /// the factory only ever reports version 1.
        /// </summary>
        public override bool Deserialize(BlobCreator creator, int version)
        {
            this.Name = creator.DeSerializeString();
            this.On = creator.DeSerializeBool();
            return true;
        }
    }

    /// <summary>
    /// The caller's factory: a string column and a check-box column.
    /// </summary>
    internal sealed class RuleFactory : NcmGridItemFactory
    {
        /// <summary>
        /// Returned as MaxRowCount. Most tests leave it at its default of 0; the test that sets 3
        /// shows the grid stops adding rows at that count.
        /// </summary>
        public int MaxRows { get; set; }

        /// <summary>
        /// Read on each delete request through IsRemoveAllowed, so a test can change it after the
        /// grid is already shown.
        /// </summary>
        public bool RemoveAllowed { get; set; } = true;

        public override string ItemName
        {
            get { return "Rule"; }
        }

        public override int MaxRowCount
        {
            get { return this.MaxRows; }
        }

        public override int Version()
        {
            return 1;
        }

        public override NcmGridItem Default()
        {
            // A row added through the default input row starts as this item, which the tests see
            // as new:False.
            return new RuleItem { Name = "new" };
        }

        public override bool IsRemoveAllowed(List<NcmGridItem> itemList)
        {
            return this.RemoveAllowed;
        }

        /// <summary>
        /// Pairs each column with a getter and a setter over the same item. The setters cast the
        /// value to the column's type, return no settings and always report success. The handler is
        /// attached last so the grid hears this container's property changes.
        /// </summary>
        public override NcmGridPropertyContainer GetPropertyContainer(NcmGridItem item, EventHandler<NcmGridPropertySetEventArgs> handler)
        {
            NcmGridPropertyContainer container = new NcmGridPropertyContainer(item);
            container.Add(new NcmGridDelegateAdapter(this.Column("Name"), item, i => ((RuleItem)i).Name,
                (NcmGridItem i, object v, ref List<NcmGridSetting> s) => { ((RuleItem)i).Name = (string)v; return true; }));
            container.Add(new NcmGridDelegateAdapter(this.Column("On"), item, i => ((RuleItem)i).On,
                (NcmGridItem i, object v, ref List<NcmGridSetting> s) => { ((RuleItem)i).On = (bool)v; return true; }));
            container.PropertyChanged += handler;
            return container;
        }

        protected override void CreateColumnDescriptions()
        {
            // Columns are added as Name and then On. The adapters above look them up by these
            // headers, and the tests expect this order.
            NcmGridColumnDescription name = new NcmGridColumnDescription { Header = "Name" };
            name.SetStyleString();
            NcmGridColumnDescription on = new NcmGridColumnDescription { Header = "On" };
            on.SetStyleCheckbox();
            this.ColumnDescs.Add(name);
            this.ColumnDescs.Add(on);
        }
    }

    public class GridTests : IDisposable
    {
        private const string s_Blob = "Rules";

        private readonly WorkingContext m_Context = new WorkingContext();
        private readonly Form m_Form = new Form();
        private readonly IConfigObject m_ConfigObject;

        public GridTests()
        {
            // Seeds the shared blob with two rules through a separate container before any test
            // opens its own.
            this.m_ConfigObject = GridTestHost.NewConfigObject(this.m_Context, s_Blob, "Other");
            NcmGridContainer seed = new NcmGridContainer(this.m_ConfigObject, s_Blob, new RuleFactory());
            seed.Add(new RuleItem { Name = "alpha", On = true });
            seed.Add(new RuleItem { Name = "beta" });
            seed.WriteToConfigObject();
        }

        public void Dispose()
        {
            // Disposing the form also disposes the grid controls that Show added to it.
            this.m_Form.Dispose();
        }

        [Fact]
        public void J21_RowsInTheBlobComeBackAndAnOutsideWriteReloadsAndCommits()
        {
            // A newly opened container reads the seeded rows back from the blob.
            NcmGridContainer container = new NcmGridContainer(this.m_ConfigObject, s_Blob, new RuleFactory(), true, true);
            Assert.Equal(new[] { "alpha:True", "beta:False" }, Texts(container));

            List<NcmGridCommitEventArgs> commits = new List<NcmGridCommitEventArgs>();
            // Commits arrive only once ListenToChange is on and a handler is attached.
            container.ListenToChange = true;
            container.CommitEvent += (sender, e) => commits.Add(e);

            // The container writing its own blob raises no commit, and neither does a write to the
            // other attribute.
            container.WriteToConfigObject();
            GridTestHost.WriteAttribute(this.m_ConfigObject, "Other", container.Serialize());
            Assert.Empty(commits);

            // A second container writing the same blob counts as an outside change. The listening
            // container reloads to beta:False and raises exactly one commit whose Store flag is
            // false.
            NcmGridContainer outside = new NcmGridContainer(this.m_ConfigObject, s_Blob, new RuleFactory());
            outside.Data.RemoveAt(0);
            outside.WriteToConfigObject();

            Assert.Equal(new[] { "beta:False" }, Texts(container));
            Assert.False(Assert.Single(commits).Store);
        }

        [Fact]
        public void ACommitOrAnOutsideWriteWithNoSubscriberPassesAndADisposedContainerStopsListening()
        {
            // With no CommitEvent subscriber, both a commit and an outside write go through
            // without error. The container disposed below receives no commit even though it was
            // listening.
            NcmGridContainer alone = new NcmGridContainer(this.m_ConfigObject, s_Blob, new RuleFactory(), true, true);
            alone.ListenToChange = true;
            alone.Commit(this);
            NcmGridContainer disposed = new NcmGridContainer(this.m_ConfigObject, s_Blob, new RuleFactory(), true, true);
            List<NcmGridCommitEventArgs> commits = new List<NcmGridCommitEventArgs>();
            disposed.ListenToChange = true;
            disposed.CommitEvent += (sender, e) => commits.Add(e);
            disposed.Dispose();

            NcmGridContainer outside = new NcmGridContainer(this.m_ConfigObject, s_Blob, new RuleFactory());
            outside.Data.RemoveAt(0);
            outside.WriteToConfigObject();

            // The container with no subscriber still reloaded to beta:False alone.
            Assert.Equal(new[] { "beta:False" }, Texts(alone));
            Assert.Empty(commits);
        }

        [Fact]
        public void J22_TheControlShowsOneRowPerItemWithTheItemsValues()
        {
            Siemens.Automation.UI.Controls.Grid.Grid grid = this.Show(new RuleFactory());

            // Name is a string column and On is painted as a check box. The grid offers a default
            // input row for new items.
            Assert.Equal(new[] { "Name", "On" }, grid.Body.Columns.Select(c => c.Identifier));
            Assert.IsType<CheckBoxCellPainter>(grid.Body.Columns["On"].Painter);
            Assert.Equal(new[] { "alpha:True", "beta:False" }, Cells(grid));
            Assert.True(grid.Body.GridLayout.DefaultInputRow);

            // Draws the grid and counts dark pixels. The offsets assume a header band and rows 22
            // pixels high. The first sample falls in row 0's name cell. The second falls below the
            // default input row, where the test expects nothing drawn.
            using (System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(grid.Width, grid.Height))
            {
                grid.DrawToBitmap(bitmap, new System.Drawing.Rectangle(0, 0, grid.Width, grid.Height));
                Assert.True(Ink(bitmap, 30, 22 + 2, 90, 18) > 0, "no text in the first row's name cell");
                Assert.Equal(0, Ink(bitmap, 30, (22 * 4) + 2, 90, 18));
            }
        }

        [Fact]
        public void J23_AddDeleteAndEditByCommandAreStoredAndACommitRunsItsMethod()
        {
            Siemens.Automation.UI.Controls.Grid.Grid grid = this.Show(new RuleFactory());

            // Row index RowCount is the default input row. Clicking it adds the factory's default
            // item, which is stored at once.
            grid.ClickCell(grid.Body.GridData.RowCount, "Name");
            Assert.Equal(new[] { "alpha:True", "beta:False", "new:False" }, this.Stored());

            grid.ClickCell(0, "Name");
            // Delete acts on the row clicked above, row 0, and reports ok. Both the blob and the
            // view lose alpha.
            Assert.Equal(CommandReturnCodes.ok, this.Delete(grid).ReturnCode);
            Assert.Equal(new[] { "beta:False", "new:False" }, this.Stored());
            Assert.Equal(new[] { "beta:False", "new:False" }, Cells(grid));

            // Setting the adapter's value renames row 1 to gamma. Clicking its On check box
            // toggles it to true, and both changes are stored.
            grid.Body.GridData.GetObjectAttribute(grid.Body.GridData.RowFromIndex(1), "Name").PropertyAdapter.PropertyValue = "gamma";
            grid.ClickCell(1, "On");
            Assert.Equal(new[] { "beta:False", "gamma:True" }, this.Stored());

            NcmGridContainer container = this.m_Container;
            IWorkingContext seen = null;
            // Commit hands its parameter and the shared working context to the method. With the
            // store flag true, the change is written to the blob and shown in the view.
            container.Commit(this, "delta", true, (parameters, workingContext) =>
            {
                seen = workingContext;
                ((RuleItem)container.Data[0]).Name = (string)parameters;
            });
            Assert.Same(this.m_Context, seen);
            Assert.Equal(new[] { "delta:False", "gamma:True" }, this.Stored());
            Assert.Equal(new[] { "delta:False", "gamma:True" }, Cells(grid));
        }

        [Fact]
        public void DeleteNeedsTheFocusAndTheFactorysConsent()
        {
            RuleFactory factory = new RuleFactory();
            Siemens.Automation.UI.Controls.Grid.Grid grid = this.Show(factory);
            // A null column clicks row 0's row header, selecting that row.
            grid.ClickCell(0, null);

            // With focus on another control, Delete returns success. With the grid focused but the
            // factory refusing, it returns ok. Neither call removes a row.
            this.m_Form.Controls.Add(new TextBox());
            this.m_Form.Controls[1].Focus();
            Assert.Equal(CommandReturnCodes.success, this.Delete(grid).ReturnCode);

            grid.Focus();
            factory.RemoveAllowed = false;
            Assert.Equal(CommandReturnCodes.ok, this.Delete(grid).ReturnCode);
            Assert.Equal(new[] { "alpha:True", "beta:False" }, this.Stored());
            Assert.Equal(2, grid.Body.GridData.RowCount);
        }

        [Fact]
        public void TheDefaultInputRowGoesAtTheMaximumRowCountAndACommitWithoutStoreStoresNothing()
        {
            Siemens.Automation.UI.Controls.Grid.Grid grid = this.Show(new RuleFactory { MaxRows = 3 });

            // With MaxRows 3 the input row sits at index 2. Filling it reaches the limit, so the
            // default input row goes away and a click at index 3 adds nothing.
            grid.ClickCell(2, "Name");
            Assert.False(grid.Body.GridLayout.DefaultInputRow);
            grid.ClickCell(3, "Name");
            Assert.Equal(3, grid.Body.GridData.RowCount);

            // With store false, the method's change reaches the view's data but the blob keeps its
            // three rows.
            this.m_Container.Commit(this, "x", false, (parameters, workingContext) => ((RuleItem)this.m_Container.Data[0]).Name = "unstored");
            Assert.Equal(new[] { "alpha:True", "beta:False", "new:False" }, this.Stored());
            Assert.Equal("unstored:True", Cells(grid)[0]);
        }

        /// <summary>
        /// Set by Show, so tests must call Show before they use it.
        /// </summary>
        private NcmGridContainer m_Container;

        /// <summary>
        /// Opens a container over the shared blob, takes the controller's control, docks it in the
        /// form, shows and focuses it, and pumps pending window messages before returning it.
        /// </summary>
        private Siemens.Automation.UI.Controls.Grid.Grid Show(RuleFactory factory)
        {
            this.m_Container = new NcmGridContainer(this.m_ConfigObject, s_Blob, factory, true, true);
            IGridController controller = Factory.CreateController(this.m_Container, this.m_Context);
            Control control = controller.GetControl();
            control.Dock = DockStyle.Fill;
            this.m_Form.Controls.Add(control);
            this.m_Form.Show();
            control.Focus();
            Application.DoEvents();
            // The controller's control is cast to the grid type, and the cast throws if it is not
            // one.
            return (Siemens.Automation.UI.Controls.Grid.Grid)control;
        }

        private CommandResult Delete(Siemens.Automation.UI.Controls.Grid.Grid grid)
        {
            // Runs the Common.Delete command from the context's command processor, aimed at the
            // grid's command target, and returns its result code for the test to check.
            ICommandProcessor processor = (ICommandProcessor)this.m_Context.DlcManager.Load("Siemens.Automation.CommonServices.CommandProcessor");
            ICommand command = processor.CreateCommand("Common.Delete");
            command.CommandTarget = grid.CommandTarget;
            command.WorkingContext = this.m_Context;
            return processor.Execute(command);
        }

        private string[] Stored()
        {
            // A fresh container reads what the blob holds right now, apart from any data that
            // m_Container keeps in memory.
            return Texts(new NcmGridContainer(this.m_ConfigObject, s_Blob, new RuleFactory()));
        }

        private static string[] Texts(IEnumerable<NcmGridItem> items)
        {
            // Formats each rule as Name:On, for example alpha:True. The cast throws for an item
            // that is not a RuleItem.
            return items.Cast<RuleItem>().Select(item => item.Name + ":" + item.On).ToArray();
        }

        private static string[] Cells(Siemens.Automation.UI.Controls.Grid.Grid grid)
        {
            // Reads the same Name:On text from the grid's view data, row by row in display order.
            IViewData data = grid.Body.GridData;
            return Enumerable.Range(0, data.RowCount)
                .Select(i => data.RowFromIndex(i))
                .Select(row => data.GetObjectAttribute(row, "Name").PropertyAdapter.PropertyValue + ":" + data.GetObjectAttribute(row, "On").PropertyAdapter.PropertyValue)
                .ToArray();
        }

        /// <summary>
        /// Counts pixels below half brightness in the rectangle. GetPixel throws if the rectangle
        /// reaches outside the bitmap.
        /// </summary>
        private static int Ink(System.Drawing.Bitmap bitmap, int left, int top, int width, int height)
        {
            int dark = 0;
            for (int x = left; x < left + width; x++)
            {
                for (int y = top; y < top + height; y++)
                {
                    if (bitmap.GetPixel(x, y).GetBrightness() < 0.5f)
                    {
                        dark++;
                    }
                }
            }

            return dark;
        }
    }
}
