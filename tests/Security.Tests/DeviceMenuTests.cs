/*
 * Builds the Functions menu with DevicemenuBuilder from the template and function XML files. It
 * reads the menu back as an indented text tree or by caption path and checks its shape, flags,
 * tooltip and click behaviour. Menus are built on the test thread while a WinForms timer closes
 * any form that opens, so an error dialog becomes a returned caption. Click checks swap in a
 * writer for the static FDTContainer.Report and restore it afterwards. The remaining tests feed
 * malformed or edited XML to check error handling and enablement.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using OEMFDTContainer.Runtime;
using PowerSuite.ApplicationBase.Module.Commands;
using PowerSuite.ApplicationBase.Module.Services;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// The DTM Functions menu (014) built from the application template and a DTM's function XML
    /// kept under Data/device-menu.
    /// </summary>
    public class DeviceMenuTests
    {
        /// <summary>
        /// These files are read once, when the class is first used, so a missing data file makes
        /// the type initializer fail and with it every test in the class.
        /// </summary>
        private static readonly string DataDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "device-menu");
        private static readonly string Template = File.ReadAllText(Path.Combine(DataDir, "template.xml"));
        private static readonly string Functions = File.ReadAllText(Path.Combine(DataDir, "functions.xml"));

        /// <summary>
        /// A minimal IDTMProxy that only carries the function XML handed to GetMenuFromDTM.
        /// </summary>
        private class Proxy : IDTMProxy
        {
            public string FDTXmlFunctions { get; set; }
        }

        /// <summary>
        /// Builds the menu as the host does. A message box the builder shows is closed at once and
        /// its text returned, so a failing build can't hang the test.
        /// </summary>
        private static ToolStripMenuItem Build(DevicemenuBuilder builder, string functions, out string messageBox)
        {
            // Captured by the tick handler, this holds the caption of the last form closed, or
            // stays null when none opened during the build.
            string shown = null;
            // A Forms timer raises Tick on this thread only while messages are pumped, which a
            // modal dialog does, so the handler runs while the builder waits on its box.
            using (var timer = new Timer { Interval = 100 })
            {
                timer.Tick += (sender, e) =>
                {
                    // The list is copied first because closing a form removes it from
                    // Application.OpenForms during the enumeration.
                    foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                    {
                        shown = form.Text;
                        form.Close();
                    }
                };
                timer.Start();
                ToolStripMenuItem menu = builder.GetMenuFromDTM(new Proxy { FDTXmlFunctions = functions });
                messageBox = shown;
                return menu;
            }
        }

        private static ToolStripMenuItem Build(string template, string functions, out string messageBox)
        {
            return Build(new DevicemenuBuilder("Drive", template, new ProjectService(DataDir)), functions, out messageBox);
        }

        private static void Tree(StringBuilder text, ToolStripItem item, int depth)
        {
            // Indents two spaces per level. Separators and other non-menu items print as "----",
            // and menu items get [checked], [disabled] or [hidden] appended from Checked, Enabled
            // and Available.
            text.Append(' ', 2 * depth);
            var menuItem = item as ToolStripMenuItem;
            if (menuItem == null)
            {
                text.AppendLine("----");
                return;
            }
            text.AppendLine(menuItem.Text + (menuItem.Checked ? " [checked]" : "") + (menuItem.Enabled ? "" : " [disabled]") + (menuItem.Available ? "" : " [hidden]"));
            foreach (ToolStripItem child in menuItem.DropDownItems)
            {
                Tree(text, child, depth + 1);
            }
        }

        private static ToolStripItem Find(ToolStripItem menu, params string[] captions)
        {
            foreach (string caption in captions)
            {
                // Each caption descends one level. Single throws if a caption is missing or
                // repeated, and the cast throws if an intermediate item is not a menu item.
                menu = ((ToolStripMenuItem)menu).DropDownItems.Cast<ToolStripItem>().Single(i => i.Text == caption);
            }
            return menu;
        }

        [Fact]
        public void MenuFollowsTemplateAndHoldsTheDtmFunctions()
        {
            ToolStripMenuItem menu = Build(Template, Functions, out string messageBox);
            // A null caption means no dialog opened while the menu was built.
            Assert.Null(messageBox);

            var tree = new StringBuilder();
            Tree(tree, menu, 0);
            Assert.Equal(string.Join(Environment.NewLine,
                "Functions",
                "  Online parameters [checked]",
                "  Offline parameters",
                "  ----",
                "  Diagnostics",
                "    Monitoring",
                "      Oscilloscope",
                "      Service trace [hidden]",
                "    ----",
                "    Diagnosis [disabled]",
                "  Print [disabled]",
                "  ----",
                "  Additional functions",
                "    fdtAuditTrail",
                "    Fault history [disabled]",
                "    Maintenance",
                "      Firmware update",
                "    User manual",
                "    Release notes",
                "      gedit",
                "      xdg-open",
                ""), tree.ToString());
            Assert.Equal("Watch the device values", Find(menu, "Diagnostics", "Monitoring").ToolTipText);
        }

        [Fact]
        public void ClickOpensTheDtmFunctionThroughTheProjectService()
        {
            ToolStripMenuItem menu = Build(Template, Functions, out string messageBox);
            var report = new StringWriter();
            // Report is static, so the previous writer is saved and restored in finally, even if a
            // click throws.
            TextWriter host = FDTContainer.Report;
            FDTContainer.Report = report;
            try
            {
                Find(menu, "Diagnostics", "Monitoring", "Oscilloscope").PerformClick();
                Find(menu, "Online parameters").PerformClick();
                Find(menu, "Print").PerformClick();
                Find(menu, "Additional functions", "Maintenance").PerformClick();
            }
            finally
            {
                FDTContainer.Report = host;
            }
            // Only the Oscilloscope and Online parameters clicks report, in click order. Print,
            // which the tree shows as disabled, and Maintenance, which holds a submenu, add no
            // line.
            Assert.Equal("open function 201 of DTM Drive" + Environment.NewLine + "open function 101 of DTM Drive" + Environment.NewLine, report.ToString());
        }

        [Fact]
        public void MalformedFunctionXmlShowsTheErrorAndKeepsThePreviousMenu()
        {
            var builder = new DevicemenuBuilder("Drive", Template, new ProjectService(DataDir));
            // Unclosed XML gives a null menu and a dialog whose caption is checked below.
            Assert.Null(Build(builder, "<FDT><Functions>", out string messageBox));
            Assert.Equal("SoMove", messageBox);

            ToolStripMenuItem menu = Build(builder, Functions, out messageBox);
            // After a good build, function XML without entries returns the very same menu instance
            // and shows the dialog again.
            Assert.Same(menu, Build(builder, "<FDT xmlns=\"urn:dtm:functions\"/>", out messageBox));
            Assert.Equal("SoMove", messageBox);
        }

        [Fact]
        public void TemplateSubmenuWithOnlyASeparatorAndDisabledEntriesStaysDisabled()
        {
            // Removing the fdtObserve entry leaves Diagnostics with only a separator and the
            // Diagnosis entry. Function 101 is moved under fdtDiagnosis with enabled="false" in
            // place of checked="true", so that entry is disabled too, and the whole submenu must
            // then be disabled.
            string template = Template.Replace("<StandardMenu appID=\"fdtObserve\"/>", "");
            string functions = Functions.Replace("<StandardFunction applicationId=\"fdtOnlineParameterize\" functionId=\"101\">", "<StandardFunction applicationId=\"fdtDiagnosis\" functionId=\"101\">")
                .Replace("<Status checked=\"true\"/>", "<Status enabled=\"false\"/>");
            ToolStripMenuItem menu = Build(template, functions, out string messageBox);
            Assert.Null(messageBox);
            Assert.False(Find(menu, "Diagnostics").Enabled);
            Assert.False(Find(menu, "Diagnostics", "Diagnosis").Enabled);
        }
    }
}
