using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using OEMFDTContainer.Runtime;
using PowerSuite.ApplicationBase.Module.Commands;
using PowerSuite.ApplicationBase.Module.Services;

namespace Examples
{
    /// <summary>
    /// The FDT host's part for the DTM Functions menu module (014).
    /// </summary>
    internal static class DeviceMenuExamples
    {
        /// <summary>
        /// device-menu &lt;dtmType&gt; &lt;template.xml&gt; &lt;functions.xml&gt; [&lt;caption&gt;/&lt;caption&gt;...]...:
        /// builds the DTM's Functions menu, prints its tree and shows it as the context menu of the
        /// DTM in a project browser. The schemas for the function XML are the *.xsd beside it. The
        /// host reports the DTM functions that clicked entries open. Entries named by caption paths
        /// are clicked, then the form closes; without any, the form stays until closed.
        /// </summary>
        public static int DeviceMenu(string[] args)
        {
            if (args.Length < 3)
            {
                Console.Error.WriteLine("usage: device-menu <dtmType> <template.xml> <functions.xml> [<caption>/<caption>...]...");
                return 2;
            }
            string schemaPath = Path.GetDirectoryName(Path.GetFullPath(args[2]));
            var builder = new DevicemenuBuilder(args[0], File.ReadAllText(args[1]), new ProjectService(schemaPath));
            ToolStripMenuItem menu = builder.GetMenuFromDTM(new DTMProxy(args[2]));
            if (menu == null)
            {
                Console.WriteLine("no menu");
                return 1;
            }
            Print(menu, 0);

            var browser = new TreeView { Dock = DockStyle.Fill };
            TreeNode node = browser.Nodes.Add(args[0]);
            node.ContextMenuStrip = new ContextMenuStrip();
            node.ContextMenuStrip.Items.Add(menu);
            var form = new Form { Text = "Project browser", Width = 400, Height = 300 };
            form.Controls.Add(browser);
            form.Shown += (sender, e) =>
            {
                node.ContextMenuStrip.Show(browser, node.Bounds.Right, node.Bounds.Bottom);
                menu.ShowDropDown();
                if (args.Length > 3)
                {
                    foreach (string path in args.Skip(3))
                    {
                        ToolStripItem item = Find(menu, path.Split('/'));
                        Console.WriteLine((item == null ? "no entry " : "click ") + path);
                        item?.PerformClick();
                    }
                    form.Close();
                }
            };
            Application.Run(form);
            return 0;
        }

        private static void Print(ToolStripItem item, int depth)
        {
            string indent = new string(' ', 2 * depth);
            var menuItem = item as ToolStripMenuItem;
            if (menuItem == null)
            {
                Console.WriteLine(indent + "----");
                return;
            }
            Console.WriteLine(indent + menuItem.Text
                + (menuItem.Checked ? " [checked]" : string.Empty)
                + (menuItem.Enabled ? string.Empty : " [disabled]")
                + (menuItem.Available ? string.Empty : " [hidden]")
                + (string.IsNullOrEmpty(menuItem.ToolTipText) ? string.Empty : " (" + menuItem.ToolTipText + ")"));
            foreach (ToolStripItem child in menuItem.DropDownItems)
            {
                Print(child, depth + 1);
            }
        }

        private static ToolStripItem Find(ToolStripMenuItem menu, string[] captions)
        {
            ToolStripItem item = menu;
            foreach (string caption in captions)
            {
                item = (item as ToolStripMenuItem)?.DropDownItems.Cast<ToolStripItem>().FirstOrDefault(i => i.Text == caption);
            }
            return item;
        }
    }
}
