// The "grid" command: shows a few rows kept in a blob attribute of a stand-in config object in
// the grid control; closing the window stores the rows and prints what was stored.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using Siemens.Automation.Basics;
using Siemens.Automation.ObjectFrame;
using Siemens.Welrator.HwConfiguration.Basics.Basics;
using Siemens.Welrator.HwConfiguration.Basics.Utilities;
using Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.Utilities.Grid;

namespace Example
{
    /// <summary>
    /// Builds the rows with one container, shows them through a second, and reads them back with a
    /// third; all three use the same config object and attribute name, so the blob is what carries
    /// the rows between them.
    /// </summary>
    internal static class GridCommand
    {
        /// <summary>
        /// Attribute name shared by all three containers; a different name in one of them would
        /// make it read or write other data.
        /// </summary>
        private const string s_Blob = "FirewallRules";

        /// <summary>
        /// grid [seconds]: opens the window; with seconds, it closes itself after that time.
        /// </summary>
        public static int Run(string[] args)
        {
            WorkingContext context = new WorkingContext();
            CoreContext project = CorePersistence.CreateProject(context, "Project");
            IConfigObject configObject = project.CreateObject("Example.Firewall", string.Empty, "Firewall_1", project.EnvironmentRootObject, RelationId.None);
            // The blob attribute starts with a null value, so the seeding below creates its first
            // content.
            configObject.AttributeAccess.AddAnyAttribute<CoreBlob>(s_Blob, typeof(CoreBlob), null, false, true);
            NcmGridContainer seed = new NcmGridContainer(configObject, s_Blob, new RuleFactory());
            // RuleItem.Add returns the parent, not the child, so the chain hangs both HTTP and
            // HTTPS under "Web server" at HierarchyLevel 1.
            seed.Add(new RuleItem { Name = "Web server", Address = "192.168.0.10", Network = "192.168.0.0/24", Protocol = "tcp", Log = true }
                .Add(new RuleItem { Name = "Web server, HTTP", Address = "192.168.0.10", Network = "192.168.0.0/28", Protocol = "tcp" })
                .Add(new RuleItem { Name = "Web server, HTTPS", Address = "192.168.0.10", Network = "192.168.0.16/28", Protocol = "tcp", Log = true }));
            seed.Add(new RuleItem { Name = "Name server", Address = "10.0.0.53", Network = "10.0.0.0/8", Protocol = "udp" });
            seed.Add(new RuleItem { Name = "Router", Address = "fe80::1", Network = "fe80::/64", Protocol = "icmp", Log = true });
            // Writes the seeded rows into the blob; the containers built afterwards find the three
            // top rules there.
            seed.WriteToConfigObject();

            // This is the container the grid edits and the one committed when the window closes.
            NcmGridContainer container = new NcmGridContainer(configObject, s_Blob, new RuleFactory(), true, true);
            IGridController controller = Factory.CreateController(container, context);
            using (Form form = new Form { Text = "Firewall rules", ClientSize = new Size(760, 220) })
            {
                Control grid = controller.GetControl();
                grid.Dock = DockStyle.Fill;
                form.Controls.Add(grid);
                // Commit runs on FormClosed, so closing by hand and closing by the timer both
                // store the rows before the readback below.
                form.FormClosed += (sender, e) => container.Commit(form);
                if (args.Length > 1)
                {
                    // Seconds are parsed with the invariant culture, so "2.5" means 2500 ms on any
                    // system; a result of 0 or less makes the Timer throw, and text that is not a
                    // number makes Parse throw.
                    Timer timer = new Timer { Interval = (int)(double.Parse(args[1], CultureInfo.InvariantCulture) * 1000) };
                    // A Windows Forms timer raises Tick on the UI thread, so Close can be called
                    // from the handler directly.
                    timer.Tick += (sender, e) => form.Close();
                    timer.Start();
                }

                // Blocks until the form closes and FormClosed has committed the rows.
                Application.Run(form);
            }

            // A fresh container reads what Commit stored; Prepend puts each top rule before its
            // direct children, so only two levels are printed and grandchildren would be left out.
            foreach (RuleItem item in new NcmGridContainer(configObject, s_Blob, new RuleFactory()).Data.Cast<RuleItem>().SelectMany(item => item.Children.Prepend(item)))
            {
                // Two spaces per level, so "Web server, HTTP" at level 1 is indented by two.
                Console.WriteLine("{0}{1} | {2} | {3} | {4} | {5}", new string(' ', 2 * item.HierarchyLevel), item.Name, item.Address, item.Network, item.Protocol, item.Log ? "log" : "-");
            }

            return 0;
        }

        /// <summary>
        /// The caller's item: a firewall rule, with the rules it is made of as children.
        /// </summary>
        private sealed class RuleItem : NcmGridItem
        {
            /// <summary>
            /// Children returns this list itself, so rows added through Children are the ones
            /// Serialize writes.
            /// </summary>
            private readonly List<NcmGridItem> m_Children = new List<NcmGridItem>();

            public override List<NcmGridItem> Children
            {
                get { return this.m_Children; }
            }

            public override bool Expanded { get; set; }

            public override NcmGridItem Parent { get; set; }

            public override int HierarchyLevel { get; set; }

            public string Name { get; set; }

            public string Address { get; set; }

            public string Network { get; set; }

            public string Protocol { get; set; }

            public bool Log { get; set; }

            /// <summary>
            /// The level is computed from the parent's level at the time of the call; a child added
            /// before its parent is attached elsewhere keeps the old level plus one.
            /// </summary>
            public RuleItem Add(RuleItem child)
            {
                child.Parent = this;
                child.HierarchyLevel = this.HierarchyLevel + 1;
                this.m_Children.Add(child);
                return this;
            }

            /// <summary>
            /// Writes the five fields, then the child count, then each child in turn; Deserialize
            /// must read them in exactly this order.
            /// </summary>
            public override void Serialize(BlobCreator creator)
            {
                creator.SerializeString(this.Name);
                creator.SerializeString(this.Address);
                creator.SerializeString(this.Network);
                creator.SerializeString(this.Protocol);
                creator.SerializeBool(this.Log);
                creator.SerializeInt(this.m_Children.Count);
                this.m_Children.ForEach(child => child.Serialize(creator));
            }

            /// <summary>
            /// Parent and HierarchyLevel are not stored; Add rebuilds them for each child read, and
            /// the result is always true.
            /// </summary>
            public override bool Deserialize(BlobCreator creator, int version)
            {
                this.Name = creator.DeSerializeString();
                this.Address = creator.DeSerializeString();
                this.Network = creator.DeSerializeString();
                this.Protocol = creator.DeSerializeString();
                this.Log = creator.DeSerializeBool();
                // The count written by Serialize drives the loop; each child is filled before Add
                // attaches it to this rule.
                for (int count = creator.DeSerializeInt(); count > 0; count--)
                {
                    RuleItem child = new RuleItem();
                    child.Deserialize(creator, version);
                    this.Add(child);
                }

                return true;
            }
        }

        /// <summary>
        /// The caller's factory: the columns of a rule and their adapters.
        /// </summary>
        private sealed class RuleFactory : NcmGridItemFactory
        {
            public override string ItemName
            {
                get { return "Rule"; }
            }

            public override int Version()
            {
                return 1;
            }

            public override bool HierarchySupported()
            {
                return true;
            }

            /// <summary>
            /// Each call returns a new item, so two new rows never share one object.
            /// </summary>
            public override NcmGridItem Default()
            {
                return new RuleItem { Name = "New rule", Address = "0.0.0.0", Network = "0.0.0.0/0", Protocol = "tcp" };
            }

            /// <summary>
            /// The column names passed here equal the headers set in CreateColumnDescriptions, and
            /// the caller's handler is subscribed to every change of the returned container.
            /// </summary>
            public override NcmGridPropertyContainer GetPropertyContainer(NcmGridItem item, EventHandler<NcmGridPropertySetEventArgs> handler)
            {
                NcmGridPropertyContainer container = new NcmGridPropertyContainer(item);
                container.Add(this.Adapter("Name", item, rule => rule.Name, (rule, value) => rule.Name = (string)value));
                container.Add(this.Adapter("IP address", item, rule => rule.Address, (rule, value) => rule.Address = (string)value));
                container.Add(this.Adapter("Network", item, rule => rule.Network, (rule, value) => rule.Network = (string)value));
                // Protocol uses the hash adapter, whose setter reports false for a null value; the
                // delegate adapters always report true.
                container.Add(new NcmGridHashAdapter(this.Column("Protocol"), item, i => ((RuleItem)i).Protocol,
                    (NcmGridItem i, object value, ref List<NcmGridSetting> settings) => { ((RuleItem)i).Protocol = (string)value; return value != null; }));
                // The cast needs a bool; a null value would make it throw.
                container.Add(this.Adapter("Log", item, rule => rule.Log, (rule, value) => rule.Log = (bool)value));
                container.PropertyChanged += handler;
                return container;
            }

            protected override void CreateColumnDescriptions()
            {
                // Only the Name column is sortable, and its compare is ordinal, so "Router" sorts
                // before "router".
                NcmGridColumnDescription name = new NcmGridColumnDescription { Header = "Name", Width = 160, Sortable = true, CompareMethod = (a, b) => string.CompareOrdinal(((RuleItem)a).Name, ((RuleItem)b).Name) };
                name.SetStyleString();
                NcmGridColumnDescription address = new NcmGridColumnDescription { Header = "IP address", Width = 140 };
                address.SetStyleIP();
                NcmGridColumnDescription network = new NcmGridColumnDescription { Header = "Network", Width = 250 };
                network.SetStyleCidr();
                NcmGridColumnDescription protocol = new NcmGridColumnDescription { Header = "Protocol", Width = 100 };
                protocol.SetStyleDropDown();
                // The stored values are lower case, the same as the seeded Protocol values, so the
                // seeded rows fit the list.
                protocol.AddListItem("TCP", "tcp");
                protocol.AddListItem("UDP", "udp");
                protocol.AddListItem("ICMP", "icmp");
                NcmGridColumnDescription log = new NcmGridColumnDescription { Header = "Log", Width = 50 };
                log.SetStyleCheckbox();
                // Columns appear in the order of this array.
                this.ColumnDescs.AddRange(new[] { name, address, network, protocol, log });
            }

            /// <summary>
            /// Wraps a typed getter and setter; both cast the item to RuleItem, and the setter
            /// always reports success.
            /// </summary>
            private NcmGridDelegateAdapter Adapter(string column, NcmGridItem item, Func<RuleItem, object> get, Action<RuleItem, object> set)
            {
                return new NcmGridDelegateAdapter(this.Column(column), item, i => get((RuleItem)i),
                    (NcmGridItem i, object value, ref List<NcmGridSetting> settings) => { set((RuleItem)i, value); return true; });
            }
        }
    }
}
