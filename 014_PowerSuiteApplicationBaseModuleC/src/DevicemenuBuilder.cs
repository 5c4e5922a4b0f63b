/*
 * Builds a WinForms command menu for a device from two inputs: an XML template passed to the
 * constructor and the FDT function definition read from a DTM proxy. GetMenuFromDTM parses the
 * definition and calls GenerateMenu. GenerateMenu first lays out the template backbone as disabled
 * placeholder items keyed by appID, and records where DTM entries without a submenu should go. It
 * then inserts the DTM functions, adopting any placeholder whose ApplID matches, applies captions
 * and tooltips collected from the template names, and finally trims leading and trailing
 * separators. Clicks pass the item's FunctionID to ProjectService.DisplayFunction. The helper
 * classes at the end parse function XML elements into a tree of descriptors, each carrying
 * optional status and icon data.
 */
using System;
using System.Collections;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using OEMFDTContainer.Runtime;
using PowerSuite.ApplicationBase.Interface.Services;
using PowerSuite.ApplicationBase.Module.Services;
using PowerSuite.ApplicationBase.Module.Properties;

namespace PowerSuite.ApplicationBase.Module.Commands
{
    /// <summary>
    /// This class helps generate the DTM's <see cref="ToolStripMenuItem"/>, representing
    /// the "Commands" menu in the Project Browser.
    /// </summary>
    public class DevicemenuBuilder
    {
        /// <summary>
        /// Resource manager prefix for command entries
        /// </summary>
        private const string COMMAND_RES_PREFIX = "Command_";

        /// <summary>
        /// Resource manager prefix for command tooltip entries
        /// </summary>
        private const string COMMAND_TOOLTIP_RES_PREFIX = "Tooltip_Command_";

        /// <summary>
        /// The root <see cref="ToolStripMenuItem"/> from the menu tree
        /// </summary>
        private ToolStripMenuItem _menu;
        // XML node names used in the XML template
        private const string standardMenu = "StandardMenu";
        private const string separator = "Separator";
        private const string subMenu = "SubMenu";
        /// <summary>
        /// Template element that marks a SubMenu as the target for DTM items that would otherwise
        /// land directly under the root; see InsertTemplateElement and MakeOrUseMenuItem.
        /// </summary>
        private const string dtmFunctions = "DTMFunctions";

        /// <summary>
        /// Validator to use for checking the function XML data
        /// </summary>
        private readonly FDTValidator validator;

        /// <summary>
        /// Null when the injected IProjectService is not a ProjectService; the validator is then
        /// not created either.
        /// </summary>
        private readonly ProjectService proj;

        /// <summary>
        /// DTM type (protocol)
        /// </summary>
        private readonly string dtmType;

        /// <summary>
        /// A list of all functions includes in the template provided by the application.
        /// </summary>
        private ArrayList nameList = new ArrayList();

        /// <summary>
        /// FDT function definition as provided by the DTM
        /// </summary>
        private DTMFuncHelper4CET functionDefinition;

        /// <summary>
        /// Sub menu generated from the 'DTMFunctions' element in the XML template
        /// </summary>
        private DTMMenuItem4CET additionalCommandBranch;

        /// <summary>
        /// The XML function template, as given by the application calling us.
        /// </summary>
        private readonly string xmlTemplate;

        /// <summary>
        /// Parsed once in the constructor; GenerateTemplateMenu re-reads it on every menu rebuild.
        /// </summary>
        private readonly XmlDocument xmlDoc;

        /// <summary>
        /// Holds the root built by the most recent GenerateMenu; null until the first build.
        /// </summary>
        public virtual ToolStripMenuItem DTMFunctionMenu
        {
            get
            {
                return _menu;
            }
        }

        /// <summary>
        /// The template is parsed immediately, so malformed template XML makes construction throw
        /// before any menu exists.
        /// </summary>
        public DevicemenuBuilder(string DTMType, string functions, IProjectService projectservice)
        {
            xmlTemplate = functions;

            xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(xmlTemplate);
            proj = projectservice as ProjectService;
            if (proj != null)
            {
                // The validator receives the project's schema path; it is handed to the
                // function-definition parser in GetMenuFromDTM.
                validator = new FDTValidator(proj.SchemaPath, false);
            }
            dtmType = DTMType;
        }
        /// <summary>
        /// Rebuilds the whole menu on every call. If the definition fails to parse, GenerateMenu is
        /// skipped and the previous menu (null on the first call) is returned; if building fails
        /// midway, the partly built menu is returned.
        /// </summary>
        public ToolStripMenuItem GetMenuFromDTM(IDTMProxy dtmProxy)
        {
            try
            { // the SDM project might be in a broken state where it doesn't provide a valid FDT function definition
                // Parsing happens before any menu work, so a failure here leaves _menu untouched.
                functionDefinition = new DTMFuncHelper4CET(dtmProxy.FDTXmlFunctions, validator);
                GenerateMenu();
            }
            catch (Exception e)
            {
                // Errors are shown to the user and not rethrown, so callers always get a return
                // value.
                MessageBox.Show(e.Message, "SoMove", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
            return DTMFunctionMenu;
        }
        /// <summary>
        /// Only items created from a DTM descriptor carry a Tag; template placeholders have none
        /// and are ignored, as are items whose FunctionID is empty. Any exception from
        /// DisplayFunction is swallowed.
        /// </summary>
        private void Item_Click(object sender, EventArgs e)
        {
            // Only DTMMenuItem4CET instances subscribe to this handler, so the cast holds.
            var m = (DTMMenuItem4CET)sender;
            if (m.Tag == null || string.IsNullOrEmpty(m.FunctionID))
            {
                return;
            }
            try
            {
                proj.DisplayFunction(dtmType, m.FunctionID);
            }
            catch (Exception) { }
        }
        /// <summary>
        /// The order matters: the template goes first so DTM entries can find and adopt
        /// placeholders by appID; names are applied after insertion so template captions override
        /// DTM labels; separators are trimmed last, once the final item list is known.
        /// </summary>
        private void GenerateMenu()
        {
            _menu = new ToolStripMenuItem(Resources.Command_Functions);
            GenerateTemplateMenu();

            // If there is no function definition, only the template backbone remains in the menu.
            if (functionDefinition == null)
            {
                return;
            }

            // generate menu from DTM
            DTMFuncHelperFunctions4CET functions = functionDefinition.Functions;
            // top=true: the root Functions element gets no item of its own; its children go
            // straight into _menu.
            InsertFunctions(_menu, functions, true);

            // generate any fixed application specific menu entries
            ReplaceTempAppEntries(_menu);
            // clean up any '-' that remain at the borders
            RemoveUnnecessarySeparators(_menu);
        }

        private DTMMenuItem4CET FindStandardFunction(string appId)
        {
            // Searches the whole tree under the root, not only the current branch, so a DTM entry
            // can adopt a placeholder anywhere in the menu.
            return FindStandardFunction(_menu.DropDownItems, appId);
        }

        /// <summary>
        /// Depth-first, pre-order search that returns the first match. Non-DTMMenuItem4CET entries
        /// such as separators are skipped. For example, with a template SubMenu "X" containing
        /// StandardMenu "Y", a search for "Y" checks X, fails, recurses into X's drop-down and
        /// returns Y.
        /// </summary>
        private static DTMMenuItem4CET FindStandardFunction(ToolStripItemCollection collection, string appId)
        {
            // An empty appID never matches, so callers that pass an empty string always get a new
            // item.
            if (appId.Length == 0)
            {
                return null;
            }

            var cnt = collection.GetEnumerator();
            for (; cnt.MoveNext(); )
            {
                var m = cnt.Current as DTMMenuItem4CET;
                if (m == null)
                {
                    continue;
                }
                if (m.ApplID == appId)
                {
                    return m;
                }
                DTMMenuItem4CET found = FindStandardFunction(m.DropDownItems, appId);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        private void GenerateTemplateMenu()
        {
            additionalCommandBranch = null;
            nameList = new ArrayList();
            // in case the FDT project has an XML menu template, we use it to display the menu entries
            // because the backbone has to reflect the structure provided
            if (string.IsNullOrEmpty(xmlTemplate))
            {
                return;
            }

            XmlNode xmlRoot = xmlDoc.SelectSingleNode("Main");
            if (xmlRoot != null)
            {
                XmlNode xmlStdFuncs = xmlRoot.SelectSingleNode("StandardFunctionNames");
                if (xmlStdFuncs != null)
                {
                    // 1 - Gather a list of all standard and custom functions defined in the template
                    XmlNodeList xmlNames = xmlStdFuncs.SelectNodes("Data");
                    if (xmlNames != null)
                    {
                        foreach (XmlNode xmlNode in xmlNames)
                        {
                            // Only element nodes count; comments, whitespace and text nodes are
                            // skipped.
                            if (xmlNode.GetType() != typeof(XmlElement))
                            {
                                continue;
                            }
                            var focusNode = (XmlElement)xmlNode;

                            XmlAttribute stdFuncAttr = focusNode.GetAttributeNode("appID");
                            if (stdFuncAttr == null)
                            {
                                continue;
                            }
                            string applID = stdFuncAttr.Value;
                            // An empty appID could never match a menu item, so such entries are
                            // dropped.
                            if (applID.Length == 0)
                            {
                                continue;
                            }

                            // Name and help stay empty when no resource exists;
                            // ReplaceTempAppEntries then sets an empty caption on the matching
                            // item.
                            string stdFuncName = string.Empty;
                            string stdFuncHelp = string.Empty;

                            // use a resource manager prefix because we must not necessarily rename the existing variables
                            string resEntry = Resources.ResourceManager.GetString(COMMAND_RES_PREFIX + applID, Resources.Culture);
                            // For appID "A1" the lookups use the keys "Command_A1" and
                            // "Tooltip_Command_A1".
                            if (resEntry != null)
                            {
                                stdFuncName = resEntry;
                            }

                            // use a resource manager prefix because we must not necessarily rename the existing variables
                            string resEntry2 = Resources.ResourceManager.GetString(COMMAND_TOOLTIP_RES_PREFIX + applID, Resources.Culture);
                            if (resEntry2 != null)
                            {
                                stdFuncHelp = resEntry2;
                            }

                            // Duplicate appIDs are kept; ReplaceTempAppEntries uses the first
                            // match.
                            var stdFunc = new DTMStdFunctionTemplateNames4CET(applID, stdFuncName, stdFuncHelp);
                            //	Here we memorize the standardFunction in the list
                            nameList.Add(stdFunc);
                        }
                    }

                    // 2 - Generate the menu itself
                    xmlStdFuncs = xmlRoot.SelectSingleNode("MenuTemplate");
                    // MenuTemplate is read only when StandardFunctionNames exists, and must then
                    // be present.
                    foreach (XmlNode node in xmlStdFuncs.ChildNodes)
                    {
                        if (node.GetType() != typeof(XmlElement))
                        {
                            continue;
                        }
                        var xmlElm = (XmlElement)node;
                        // Top-level template elements go into the root; SubMenu elements recurse
                        // from here.
                        InsertTemplateElement(xmlElm, _menu);
                    }
                }
            }
        }

        /// <summary>
        /// Null unless the template contained a DTMFunctions element inside a SubMenu.
        /// </summary>
        private DTMMenuItem4CET GetAdditionalCommandsMenuItem()
        {
            return additionalCommandBranch;
        }

        /// <summary>
        /// Will return either an existing <see cref="DTMMenuItem4CET"/> or generate a new one
        /// and place it correctly into the backbone. In that case the text and tooltip are taken
        /// from the appID.
        /// </summary>
        /// <param name="currentBranch">The current insert parent</param>
        /// <param name="appID">The (by the '.fdtm' file specified - if lucky) ID</param>
        /// <param name="caption">The 'name' to use the item. Taken from the string ressource table with index 'appID'</param>
        /// <param name="funcBase"></param>
        /// <returns>A <see cref="DTMMenuItem4CET"/> which is part of the menu backbone</returns>
        private DTMMenuItem4CET MakeOrUseMenuItem(ToolStripMenuItem currentBranch, string appID, string caption, DTMFuncHelperBase4CET funcBase)
        {
            // see if the menu item already exists
            DTMMenuItem4CET existingDTMMenuItem = FindStandardFunction(appID);
            // An item is built when no match exists, which is always the case for an empty appID;
            // otherwise the existing item, typically a template placeholder, is adopted.
            if (existingDTMMenuItem == null)
            {
                // no parameters set ==> generating a separator depending on the sepType
                if (funcBase.Status.Separator)
                {
                    // The returned item is never added to any menu; only the plain
                    // ToolStripSeparator is, so later SetStatus calls on the returned item have no
                    // visible effect.
                    existingDTMMenuItem = new DTMMenuItem4CET(appID, "-", string.Empty);
                    currentBranch.DropDownItems.Add(new ToolStripSeparator());
                    return existingDTMMenuItem;
                }

                // This constructor pulls ApplID, FunctionID and help from the descriptor through
                // SetIDs.
                existingDTMMenuItem = new DTMMenuItem4CET(appID, caption, funcBase);

                existingDTMMenuItem.Click += Item_Click;
                // Focuses the hosting control before the click is handled; see ItemMouseDown.
                existingDTMMenuItem.MouseDown += ItemMouseDown;

                // add any application specific functions to the additional commands submenu
                if (currentBranch.GetType() != typeof(DTMMenuItem4CET))
                {
                    // Only items aimed at the plain root are redirected into the DTMFunctions
                    // submenu; items whose branch is already a DTMMenuItem4CET stay where they
                    // are.
                    DTMMenuItem4CET createdSubmenu = GetAdditionalCommandsMenuItem();
                    if (createdSubmenu != null)
                    {
                        currentBranch = createdSubmenu;
                    }
                }

                currentBranch.DropDownItems.Add(existingDTMMenuItem);
            }
            else
            {
                // The first adoption assigns the Tag, which refreshes ApplID and FunctionID from
                // the descriptor. AlreadySet then stops a later DTM entry with the same appID from
                // replacing it, until the template overload resets the flag.
                if (!existingDTMMenuItem.AlreadySet)
                {
                    existingDTMMenuItem.Tag = funcBase;
                }
                existingDTMMenuItem.AlreadySet = true;
            }
            return existingDTMMenuItem;
        }

        /// <summary>
        /// Handles mouse-down on DTM items by focusing the control that ultimately owns the clicked
        /// item.
        /// </summary>
        private void ItemMouseDown(object sender, MouseEventArgs e)
        {
            var ts = sender as ToolStripItem;
            if (ts == null)
            {
                return;
            }
            Control parent = GetOwnerControl(ts);
            if (parent != null && parent.CanFocus)
            {
                parent.Focus();
            }
        }

        /// <summary>
        /// Recursively search for the owning <see cref="Control"/> of the given <see cref="ToolStrip"/>.
        /// </summary>
        /// <param name="toolStrip">Any kind of <see cref="ToolStrip"/>. Sub items are supported.</param>
        /// <returns>The owning <see cref="Control"/> or <c>null</c> if no parent could be found.</returns>
        internal Control GetOwnerControl(ToolStripItem toolStrip)
        {
            // Walks up the OwnerItem chain to the top-level item and returns its ToolStrip, which
            // is a Control; returns null if that item is not yet placed on a strip.
            if (toolStrip.OwnerItem == null)
            {
                return toolStrip.Owner;
            }
            return GetOwnerControl(toolStrip.OwnerItem);
        }

        /// <summary>
        /// Will return either an existing <see cref="DTMMenuItem4CET"/> or generate a new one
        /// and place it correctly into the backbone. In that case the text and tooltip are taken
        /// from the appID.
        /// </summary>
        /// <param name="currentBranch">The current insert parent</param>
        /// <param name="appID">The (by the '.fdtm' file specified - if lucky) ID</param>
        /// <param name="caption">The 'name' to use the item. Taken from the string ressource table with index 'appID'</param>
        /// <param name="tooltip">The tooltip to use the item. Taken from the string ressource table with index 'appID'</param>	
        /// <returns>A <see cref="DTMMenuItem4CET"/> which is part of the menu backbone</returns>
        private DTMMenuItem4CET MakeOrUseMenuItem(ToolStripDropDownItem currentBranch, string appID, string caption, string tooltip)
        {
            // see if the menu item already exists
            DTMMenuItem4CET existingDTMMenuItem = FindStandardFunction(appID);
            // Template overload: a new item is a disabled placeholder with no Tag, so Item_Click
            // ignores it until a DTM entry adopts it. Reusing an existing item clears AlreadySet
            // so the next DTM entry with this appID may set its Tag.
            if (existingDTMMenuItem == null)
            {
                existingDTMMenuItem = new DTMMenuItem4CET(appID, caption, tooltip);

                existingDTMMenuItem.Click += Item_Click;

                currentBranch.DropDownItems.Add(existingDTMMenuItem);
            }
            else
            {
                existingDTMMenuItem.AlreadySet = false;
            }
            return existingDTMMenuItem;
        }

        /// <summary>
        /// Insert one element into the 'submenu'
        /// </summary>
        /// <param name="xmlElm">The current template element</param>
        /// <param name="menu">The menu the element is inserted into</param>
        private void InsertTemplateElement(XmlElement xmlElm, ToolStripMenuItem menu)
        {
            // Element names are compared exactly, including any prefix; unknown names are ignored.
            switch (xmlElm.Name)
            {
                case standardMenu:
                    {
                        // in this case we fill a standard command item correctly
                        string appId = string.Empty;
                        XmlAttribute appIDAttr = xmlElm.GetAttributeNode("appID");
                        if (appIDAttr != null)
                        {
                            appId = appIDAttr.Value;
                        }
                        // Caption and tooltip are both the raw appID; ReplaceTempAppEntries later
                        // replaces them if StandardFunctionNames lists that ID.
                        MakeOrUseMenuItem((ToolStripDropDownItem)menu, appId, appId, appId);
                        break;
                    }
                case separator:
                    {
                        string appIdSp = string.Empty;
                        XmlAttribute appIDAttr = xmlElm.GetAttributeNode("appID");
                        if (appIDAttr != null)
                        {
                            appIdSp = appIDAttr.Value;
                        }

                        // no subelements, insert a base 'ToolStripSeparator'
                        menu.DropDownItems.Add(new ToolStripSeparator());
                        break;
                    }
                case subMenu:
                    {
                        // in this case we expect more attributes and we go through subelements (commands, submenus, separators)
                        string label = string.Empty;
                        string tooltip = string.Empty;
                        string id = string.Empty;
                        // A SubMenu without an ID attribute is skipped together with all of its
                        // children.
                        XmlAttribute labelAttr = xmlElm.GetAttributeNode("ID");
                        if (labelAttr != null)
                        {
                            id = labelAttr.Value;

                            string resEntryl = Resources.ResourceManager.GetString(COMMAND_RES_PREFIX + id, Resources.Culture);
                            if (resEntryl != null)
                            {
                                label = resEntryl;
                            }

                            string resEntryt = Resources.ResourceManager.GetString(COMMAND_TOOLTIP_RES_PREFIX + id, Resources.Culture);
                            if (resEntryt != null)
                            {
                                tooltip = resEntryt;
                            }

                            DTMMenuItem4CET obj = MakeOrUseMenuItem((ToolStripDropDownItem)menu, id, label, tooltip);
                            // This flag makes SetStatus recompute the submenu's Enabled state from
                            // its children.
                            obj.TemplateSubmenu = true;

                            foreach (XmlNode node in xmlElm.ChildNodes)
                            {
                                if (node.GetType() != typeof(XmlElement))
                                {
                                    continue;
                                }
                                var submenuElement = (XmlElement)node;
                                // Recursion places children inside this submenu, so nested
                                // SubMenus produce nested drop-downs.
                                InsertTemplateElement(submenuElement, obj);
                            }
                        }
                        break;
                    }
                case dtmFunctions:
                    {
                        // this marks the position where we expect application specific menu entries
                        if (menu.GetType() == typeof(DTMMenuItem4CET) && additionalCommandBranch == null)
                        {
                            // Only the first DTMFunctions inside a SubMenu counts; one placed
                            // directly under the root is ignored because the root is a plain
                            // ToolStripMenuItem.
                            additionalCommandBranch = (DTMMenuItem4CET)menu;
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Returns false when there is no status or when the target is not exactly a
        /// DTMMenuItem4CET, for example the root in the top-level call. Otherwise it applies
        /// checked, enabled and visible, may re-evaluate the parent template submenu, and loads the
        /// icon.
        /// </summary>
        private bool SetStatus(ToolStripMenuItem menu, DTMFuncHelperStatus4CET status, DTMFuncHelperIcon4CET icon)
        {
            // returns TRUE if Status information was found in file
            if (status == null)
            {
                return false;
            }

            // if the type can't be cast -> finish here
            if (menu.GetType() != typeof(DTMMenuItem4CET))
            {
                return false;
            }

            var item = menu as DTMMenuItem4CET;
            if (item != null)
            {
                item.Checked = status.Checked;
                item.Enabled = status.Enabled;

                var p = (ToolStripMenuItem)item.OwnerItem;
                if (p != null && typeof(DTMMenuItem4CET) == p.GetType())
                {
                    var ownerItem = (DTMMenuItem4CET)p;
                    if (ownerItem.TemplateSubmenu)
                    {
                        bool anyVisible = false;
                        // The parent is enabled if any menu-item child is enabled; separators are
                        // excluded. Children with A enabled and B a disabled placeholder keep the
                        // parent enabled. Since this runs on each child update, the result
                        // reflects sibling states at the time of the last update.
                        foreach (ToolStripMenuItem o in p.DropDownItems.OfType<ToolStripMenuItem>())
                        {
                            anyVisible |= o.Enabled;
                        }
                        ownerItem.Enabled = anyVisible;
                    }
                }

                // Hidden is applied after the parent's enabled check, which looks only at Enabled
                // and not Visible.
                item.Visible = !status.Hidden;

                if (icon != null)
                {
                    // A missing Icon element leaves IconPath null and File.Exists returns false,
                    // so no load is attempted; load failures are ignored.
                    if (System.IO.File.Exists(icon.IconPath))
                    {
                        try
                        {
                            item.Image = System.Drawing.Image.FromFile(icon.IconPath);
                        }
                        catch (Exception) { }
                    }
                }
            }
            return true;
        }


        /// <summary>
        /// Dispatches each descriptor by FunctionType. Hidden entries are skipped before any item
        /// is created, so a template placeholder with the same appID stays disabled and without a
        /// Tag.
        /// </summary>
        private void InsertDataFunctions(ToolStripMenuItem parent, ArrayList funcList)
        {
            foreach (DTMFuncHelperBase4CET list in funcList)
            {
                if (list.Status.Hidden)
                {
                    continue;
                }

                switch (list.FunctionType)
                {
                    case DTMFunctionType.StandardFunctions:
                        {
                            var data = list as DTMFuncHelperStandardFunctions4CET;
                            InsertStandardFunctions(parent, data);
                            break;
                        }
                    case DTMFunctionType.Functions:
                        {
                            var data = list as DTMFuncHelperFunctions4CET;
                            InsertFunctions(parent, data, false);
                            break;
                        }
                    case DTMFunctionType.StandardFunction:
                        {
                            var data = list as DTMFuncHelperStandardFunction4CET;
                            if (data == null)
                            {
                                break;
                            }
                            InsertStandardFunction(parent, data);
                            break;
                        }
                    case DTMFunctionType.Function:
                        {
                            var data = list as DTMFuncHelperFunction4CET;
                            if (data == null)
                            {
                                break;
                            }
                            InsertFunction(parent, data);
                            break;
                        }
                    case DTMFunctionType.Document:
                        {
                            var data = list as DTMFuncHelperDocument4CET;
                            if (data == null)
                            {
                                break;
                            }
                            InsertDocument(parent, data);
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// With top=false a branch item is created or adopted for this Functions node and its
        /// children go under it. With top=true everything goes into parent directly.
        /// </summary>
        private void InsertFunctions(ToolStripMenuItem parent, DTMFuncHelperFunctions4CET funcs, bool top)
        {
            DTMMenuItem4CET insertbranch = null;
            try
            {
                // in case we are a sub element of the device ...
                if (!top)
                {
                    insertbranch = MakeOrUseMenuItem(parent, funcs.AppId, funcs.Label, funcs);
                }

                // In the top-level case the status targets the root, where SetStatus returns
                // false.
                SetStatus(insertbranch ?? parent, funcs.Status, funcs.Icon);

                if (funcs.DataList != null)
                {
                    InsertDataFunctions(insertbranch ?? parent, funcs.DataList);
                }
                // Cleared on success, so the finally block disposes the branch only when an
                // exception escapes after it was made; the exception still propagates.
                insertbranch = null;
            }
            finally
            {
                if (insertbranch != null)
                {
                    insertbranch.Dispose();
                }
            }
        }

        private void InsertStandardFunctions(ToolStripMenuItem parent, DTMFuncHelperStandardFunctions4CET stdfunc)
        {
            // The branch is keyed by AppId with FdtName as its caption; only Functions and
            // Function children in FunctionList are inserted, other types are ignored.
            DTMMenuItem4CET insertbranch = MakeOrUseMenuItem(parent, stdfunc.AppId, stdfunc.FdtName, stdfunc);
            {
                SetStatus(insertbranch, stdfunc.Status, stdfunc.Icon);

                foreach (DTMFuncHelperBase4CET l in stdfunc.FunctionList)
                {
                    switch (l.FunctionType)
                    {
                        case DTMFunctionType.Functions:
                            {
                                var list = (DTMFuncHelperFunctions4CET)l;
                                InsertFunctions(insertbranch, list, false);
                                break;
                            }
                        case DTMFunctionType.Function:
                            InsertFunction(insertbranch, (DTMFuncHelperFunction4CET)l);
                            break;
                    }
                }
            }
        }

        private void InsertFunction(ToolStripMenuItem parent, DTMFuncHelperFunction4CET func)
        {
            // The empty appID means a new item every time, never matched to a template
            // placeholder.
            DTMMenuItem4CET insertbranch = MakeOrUseMenuItem(parent, string.Empty, func.Label, func);
            SetStatus(insertbranch, func.Status, func.Icon);
        }

        private void InsertStandardFunction(ToolStripMenuItem parent, DTMFuncHelperStandardFunction4CET func)
        {
            // Keyed by AppId so it lands on a template placeholder with the same ID; the raw AppId
            // caption is replaced later if template names list it.
            DTMMenuItem4CET insertbranch = MakeOrUseMenuItem(parent, func.AppId, func.AppId, func);
            {
                SetStatus(insertbranch, func.Status, func.Icon);
            }
        }

        private void InsertDocument(ToolStripMenuItem parent, DTMFuncHelperDocument4CET func)
        {
            // Document SetData fills only appId and help, so FunctionID is set here. With Path
            // "a.pdf" and MimeType "m" it becomes "a.pdf;m". With no MimeType and one program "P1"
            // it becomes "a.pdf;P1". With programs "P1" and "P2", two child items get "a.pdf;P1"
            // and "a.pdf;P2" while the parent keeps "a.pdf".
            DTMMenuItem4CET insertbranch = MakeOrUseMenuItem(parent, string.Empty, func.Label, func);
            {
                insertbranch.FunctionID = func.Path;
                insertbranch.Text = func.Label;
                var sb = new StringBuilder(func.Path);
                if (func.MimeType.Length > 0)
                {
                    // A non-empty MimeType wins, and OpenWith is then ignored.
                    insertbranch.FunctionID = sb.Append(";").Append(func.MimeType).ToString();
                }
                else
                {
                    if (func.OpenWith != null)
                    {
                        if (func.OpenWith.Count > 1)
                        {
                            foreach (object t in func.OpenWith)
                            {
                                string openWith = t?.ToString();
                                // Children use the same descriptor, so their ApplID is also the
                                // path; only their FunctionID differs.
                                DTMMenuItem4CET o = MakeOrUseMenuItem(insertbranch, string.Empty, openWith, func);
                                {
                                    o.FunctionID = new StringBuilder(func.Path).Append(";").Append(openWith).ToString();
                                }
                            }
                        }
                        else
                        {
                            if (func.OpenWith.Count == 1)
                            {
                                insertbranch.FunctionID = sb.Append(";").Append(func.OpenWith[0]).ToString();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Recursive pre-order pass. Every DTMMenuItem4CET whose ApplID matches a template name
        /// gets that caption and tooltip, overriding the DTM label, even when the resource strings
        /// are empty. The root is a plain ToolStripMenuItem and is only recursed into.
        /// </summary>
        private void ReplaceTempAppEntries(ToolStripMenuItem menu)
        {
            if (typeof(DTMMenuItem4CET) == menu.GetType())
            {
                var uname = (DTMMenuItem4CET)menu;
                // apply the template caption and help to the matching menu entry
                foreach (DTMStdFunctionTemplateNames4CET mname in nameList)
                {

                    if (mname.Id == uname.ApplID)
                    {
                        // The descriptor's Help is updated as well, so it matches the tooltip.
                        if (uname.Tag != null)
                        {
                            uname.Tag.Help = mname.Help;
                        }
                        uname.Help = mname.Help;
                        uname.Text = mname.Caption;
                        // First match wins when nameList holds duplicates.
                        break;
                    }
                }
            }
            foreach (object o in menu.DropDownItems)
            {
                var uname = o as DTMMenuItem4CET;
                if (uname != null)
                {
                    ReplaceTempAppEntries(uname);
                }
            }
        }

        /// <summary>
        /// Removes at most one leading and one trailing separator per level, then recurses into
        /// DTMMenuItem4CET children. Adjacent separators in the middle remain, and hidden items are
        /// not considered. Example: [sep, sep, A, sep] becomes [sep, A].
        /// </summary>
        private static void RemoveUnnecessarySeparators(ToolStripMenuItem menu)
        {
            if (menu.DropDownItems.Count <= 0)
            {
                return;
            }
            // clean up any leading or trailing '-' within the list
            if (menu.DropDownItems[0] is ToolStripSeparator)
            {
                menu.DropDownItems.RemoveAt(0);
            }
            // Re-read after the possible removal so the trailing index is correct; a lone
            // separator leaves the count at 0.
            int count = menu.DropDownItems.Count;
            if (count > 0 && menu.DropDownItems[count - 1] is ToolStripSeparator)
            {
                menu.DropDownItems.RemoveAt(count - 1);
            }

            foreach (object o in menu.DropDownItems)
            {
                if (o is DTMMenuItem4CET)
                {
                    RemoveUnnecessarySeparators((DTMMenuItem4CET)o);
                }
            }
        }
    }
    /// <summary>
    /// FDT functions definition list entry
    /// </summary>
    internal class DTMStdFunctionTemplateNames4CET
    {
        /// <summary>
        /// Set once in the constructor; caption and help are the resource strings, or empty when no
        /// entry exists.
        /// </summary>
        private string id;
        private string caption;
        private string help;

        public DTMStdFunctionTemplateNames4CET(string id, string caption, string help)
        {
            this.id = id;
            this.caption = caption;
            this.help = help;
        }

        public string Id
        {
            get
            {
                return id;
            }
        }
        public string Caption
        {
            get
            {
                return caption;
            }
        }
        public string Help
        {
            get
            {
                return help;
            }
        }
    }
    /// <summary>
    /// Command menu entry constructed out of a FDT function definition
    /// </summary>
    internal class DTMMenuItem4CET : ToolStripMenuItem
    {
        /// <summary>
        /// Null for template placeholders, which is what Item_Click checks before dispatching.
        /// </summary>
        protected DTMFuncHelperBase4CET tag;
        /// <summary>
        /// Keeps the appID given at construction; unlike _appId, the Tag setter does not change it.
        /// </summary>
        protected string uniqueName;
        protected string _appId;
        protected string functionId;
        protected string _help;
        /// <summary>
        /// Backing field of AlreadySet; true once a DTM entry has adopted this item.
        /// </summary>
        protected bool set;
        protected bool templateSubmenu;

        /// <summary>
        /// Fields are filled through the descriptor's SetIDs. The item keeps the default enabled
        /// state, and _help is set without updating ToolTipText; only the Help setter updates the
        /// tooltip.
        /// </summary>
        public DTMMenuItem4CET(string appID, string text, DTMFuncHelperBase4CET tag) : base(text)
        {
            //since appid is not always unique the menu name is unique
            uniqueName = appID;

            this.tag = tag;
            if (this.tag != null)
            {
                this.tag.SetIDs(ref _appId, ref functionId, ref _help);
            }
        }

        public DTMMenuItem4CET()
        {
        }

        /// <summary>
        /// Template placeholder: it starts disabled with no tag until a DTM entry adopts it through
        /// the Tag setter and SetStatus.
        /// </summary>
        internal DTMMenuItem4CET(string appID, string text, string help) : base(text)
        {
            //since appId is not always unique the menu name is unique
            uniqueName = appID;
            tag = null;

            this._appId = appID;
            this._help = help;

            ToolTipText = help;
            Enabled = false;
        }

        internal string UniqueName
        {
            get
            {
                return uniqueName;
            }
        }

        /// <summary>
        /// Hides ToolStripItem.Tag with a typed property, so code holding the item as a
        /// ToolStripItem sees the base Tag instead. The setter refreshes ApplID and FunctionID from
        /// the new descriptor.
        /// </summary>
        public DTMFuncHelperBase4CET Tag
        {
            get
            {
                return tag;
            }

            set
            {
                // converts all valid IDs from the tag to the associated strings (FID - AppID)
                tag = value;
                if (tag != null)
                {
                    string help = string.Empty;
                    // The help value from SetIDs is discarded, so the current tooltip is kept.
                    tag.SetIDs(ref _appId, ref functionId, ref help);
                }
            }
        }

        public string ApplID
        {
            get
            {
                return _appId;
            }
        }
        public string FunctionID
        {
            get
            {
                return functionId;
            }

            set
            {
                functionId = value;
            }
        }

        public string Help
        {
            get
            {
                return _help;
            }

            set
            {
                _help = value;
                // Keeps the tooltip in step with the help text.
                ToolTipText = _help;
            }
        }

        /// <summary>
        /// Set by the descriptor overload of MakeOrUseMenuItem and cleared by the template
        /// overload.
        /// </summary>
        internal bool AlreadySet
        {
            get
            {
                return set;
            }

            set
            {
                set = value;
            }
        }

        internal bool TemplateSubmenu
        {
            get
            {
                return templateSubmenu;
            }
            set
            {
                templateSubmenu = value;
            }
        }
    }


    /// <summary>
    /// Base of the function descriptors. The constructor keeps the element's outer XML, the node id
    /// and parsed Status and Icon children resolved with the "ns" prefix from nsMgr, so Status and
    /// Icon are never null after construction. Subclasses set type and implement SetData.
    /// </summary>
    internal abstract class DTMFuncHelperBase4CET
    {
        protected DTMFunctionType type;
        protected string fdtNodeId;

        /// <summary>
        /// Fills the menu item's IDs by reference; an implementation may leave an argument
        /// untouched, and the caller's value then stays as it was.
        /// </summary>
        protected abstract void SetData(ref string appId, ref string functionId, ref string helpId);

        public DTMFuncHelperBase4CET(XmlElement xml, XmlNamespaceManager nsMgr) : this(xml, nsMgr, null)
        {
        }

        protected string help = string.Empty;
        private DTMFuncHelperStatus4CET status;
        private DTMFuncHelperIcon4CET icon;
        protected string _xmlData = string.Empty;
        public DTMFuncHelperBase4CET(XmlElement xml, XmlNamespaceManager nsMgr, string Id)
        {
            _xmlData = xml.OuterXml;
            fdtNodeId = Id;

            status = new DTMFuncHelperStatus4CET();
            status.GenerateStatusData(xml, nsMgr);
            icon = new DTMFuncHelperIcon4CET();
            icon.GenerateIconData(xml, nsMgr);
        }
        internal string FdtNodeId
        {
            get
            {
                return fdtNodeId;
            }
            set
            {
                fdtNodeId = value;
            }
        }

        internal string Help
        {
            get
            {
                return help;
            }
            set
            {
                help = value;
            }
        }

        internal DTMFuncHelperStatus4CET Status
        {
            get
            {
                return status;
            }
        }

        internal DTMFuncHelperIcon4CET Icon
        {
            get
            {
                return icon;
            }
        }

        internal DTMFunctionType FunctionType
        {
            get
            {
                return type;
            }
        }
        internal string XmlData
        {
            get { return _xmlData; }
            set { _xmlData = value; }
        }
        /// <summary>
        /// Lets DTMMenuItem4CET fill its fields without access to the protected SetData.
        /// </summary>
        internal void SetIDs(ref string appId, ref string functionId, ref string helpId)
        {
            SetData(ref appId, ref functionId, ref helpId);
        }
    }
    /// <summary>
    /// Defaults when the Status element or an attribute is missing: enabled true; checked, hidden
    /// and separator false.
    /// </summary>
    internal class DTMFuncHelperStatus4CET
    {
        private bool isEnabled = true;
        private bool isChecked;
        private bool isHidden;
        private bool separator;

        internal bool Checked
        {
            get
            {
                return isChecked;
            }
        }

        internal bool Enabled
        {
            get
            {
                return isEnabled;
            }
        }

        internal bool Hidden
        {
            get
            {
                return isHidden;
            }
        }

        internal bool Separator
        {
            get
            {
                return separator;
            }
        }

        internal bool GenerateStatusData(XmlElement xmlData, XmlNamespaceManager nsMgr)
        {
            // this routine internally converts values so they can be read from the application

            // Status is optional!
            var el = (XmlElement)xmlData.SelectSingleNode("ns:Status", nsMgr);
            // The return value is true when Status exists, except that a separator attribute makes
            // it return the separator value; for example, separator="false" returns false.
            if (el == null)
            {
                return false;	// Status section is not mandatory -> field values
            }

            XmlAttribute attr = el.GetAttributeNode("checked");
            if (attr != null)
            {
                // XmlConvert.ToBoolean accepts "true", "false", "1" and "0" and throws
                // FormatException for other text, which would abort descriptor construction.
                isChecked = XmlConvert.ToBoolean(attr.Value);
            }
            else
            {
                isChecked = false;
            }

            attr = el.GetAttributeNode("enabled");
            if (attr != null)
            {
                // A present 'enabled' attribute will be used
                isEnabled = XmlConvert.ToBoolean(attr.Value);
            }

            attr = el.GetAttributeNode("hidden");
            if (attr != null)
            {
                isHidden = XmlConvert.ToBoolean(attr.Value);
            }

            attr = el.GetAttributeNode("separator");
            if (attr != null)
            {
                return separator = XmlConvert.ToBoolean(attr.Value);
            }
            return true;
        }
    }
    /// <summary>
    /// IconPath stays null without an Icon element, and is empty when the element has no path
    /// attribute.
    /// </summary>
    internal class DTMFuncHelperIcon4CET
    {
        private string iconPath;

        internal string IconPath
        {
            get
            {
                return iconPath;
            }
        }
        internal bool GenerateIconData(XmlElement xmlData, XmlNamespaceManager nsMgr)
        {
            var element = (XmlElement)xmlData.SelectSingleNode("ns:Icon", nsMgr);
            if (element == null)
            {
                return false;
            }
            XmlAttribute attr = element.GetAttributeNode("path");
            if (attr != null)
            {
                iconPath = attr.Value;
            }
            else
            {
                iconPath = string.Empty;
            }
            return true;
        }
    }
    /// <summary>
    /// Reads label, help, path and Icon attributes, the mime-type attribute of an optional MimeType
    /// child, and the programName of each OpenWith child in document order.
    /// </summary>
    internal class DTMFuncHelperDocument4CET : DTMFuncHelperBase4CET
    {
        private readonly string label = string.Empty;
        private string path = string.Empty;
        private string iconPath = string.Empty;
        private readonly string mimeType = string.Empty;
        private readonly ArrayList openWith;

        internal DTMFuncHelperDocument4CET(XmlElement xmlFunc, XmlNamespaceManager nsMgr) : base(xmlFunc, nsMgr)
        {
            type = DTMFunctionType.Document;

            XmlAttribute attr = xmlFunc.GetAttributeNode("label");
            if (attr != null)
            {
                label = attr.Value;
            }

            attr = xmlFunc.GetAttributeNode("help");
            if (attr != null)
            {
                Help = attr.Value;
            }

            attr = xmlFunc.GetAttributeNode("path");
            if (attr != null)
            {
                path = attr.Value;
            }
            attr = xmlFunc.GetAttributeNode("Icon");
            if (attr != null)
            {
                iconPath = attr.Value;
            }

            var el = (XmlElement)xmlFunc.SelectSingleNode("ns:MimeType", nsMgr);
            if (el != null)
            {
                attr = el.GetAttributeNode("mime-type");
                if (attr != null)
                {
                    mimeType = attr.Value;
                }
            }
            // OpenWith children without programName are skipped.
            XmlNodeList nodeList = xmlFunc.SelectNodes("ns:OpenWith", nsMgr);
            if (nodeList != null)
            {
                foreach (XmlNode item in nodeList)
                {
                    if (typeof(XmlElement) != item.GetType())
                    {
                        continue;
                    }
                    attr = ((XmlElement)item).GetAttributeNode("programName");
                    if (attr == null)
                    {
                        continue;
                    }

                    // Created lazily, so OpenWith is null rather than empty when there is no valid
                    // entry; InsertDocument checks for null.
                    if (openWith == null)
                    {
                        openWith = new ArrayList();
                    }
                    openWith.Add(attr.Value);
                }
            }
        }

        internal string Label
        {
            get
            {
                return label;
            }
        }

        internal string Path
        {
            get
            {
                return path;
            }
        }

        internal string MimeType
        {
            get
            {
                return mimeType;
            }
        }

        internal ArrayList OpenWith
        {
            get
            {
                return openWith;
            }
        }

        protected override void SetData(ref string appId, ref string functionId, ref string helpId)
        {
            // The document path becomes the item's ApplID; functionId is left unchanged, which is
            // why InsertDocument assigns FunctionID itself.
            appId = path;
            helpId = help;
        }
    }
    internal class DTMFuncHelperFunctions4CET : DTMFuncHelperBase4CET
    {
        private ArrayList dataList;
        protected string appId = string.Empty;
        private string fdtName = string.Empty;
        private string label = string.Empty;

        internal DTMFuncHelperFunctions4CET(XmlElement xmlFunction, XmlNamespaceManager nsMgr) : base(xmlFunction, nsMgr)
        {
            type = DTMFunctionType.Functions;

            XmlAttribute attr = xmlFunction.GetAttributeNode("label");
            if (attr != null)
            {
                label = attr.Value;
            }

            // Matched by qualified name, so the attribute must be written with the "fdt" prefix.
            attr = xmlFunction.GetAttributeNode("fdt:name");
            if (attr != null)
            {
                fdtName = attr.Value;
            }

            attr = xmlFunction.GetAttributeNode("help");
            if (attr != null)
            {
                Help = attr.Value;
            }

            // The whole subtree is parsed eagerly in the constructor; nested Functions and
            // StandardFunctions recurse through their own constructors.
            GenerateListData(xmlFunction, nsMgr);
        }

        internal string AppId
        {
            get
            {
                return appId;
            }
        }

        internal string FdtName
        {
            get
            {
                return fdtName;
            }
        }

        internal string Label
        {
            get
            {
                return label;
            }
        }

        internal ArrayList DataList
        {
            get
            {
                return dataList;
            }
        }

        protected override void SetData(ref string appIdRef, ref string functionId, ref string helpId)
        {
            // AppId is never assigned in this class and stays empty; StandardFunctions set it.
            appIdRef = AppId;
            helpId = help;
        }
        private void GenerateListData(XmlElement xmlData, XmlNamespaceManager nsMgr)
        {
            // Child elements are matched by their full Name including any prefix, so only
            // unprefixed names such as "Function" are recognized.
            foreach (XmlNode node in xmlData.ChildNodes)
            {
                if (node.GetType() != typeof(XmlElement))
                {
                    continue;
                }
                var element = (XmlElement)node;

                // Created at the first element child even if its name is unknown, so DataList can
                // be empty; it is null only when there are no element children.
                if (dataList == null)
                {
                    dataList = new ArrayList();
                }

                switch (element.Name)
                {
                    case "Function":
                        var xmlFunc = new DTMFuncHelperFunction4CET(element, nsMgr);
                        dataList.Add(xmlFunc);
                        break;
                    case "StandardFunction":
                        var xmlStdFunc = new DTMFuncHelperStandardFunction4CET(element, nsMgr);
                        dataList.Add(xmlStdFunc);
                        break;
                    case "Document":
                        var doc = new DTMFuncHelperDocument4CET(element, nsMgr);
                        dataList.Add(doc);
                        break;
                    case "Functions":
                        var subFuncs = new DTMFuncHelperFunctions4CET(element, nsMgr);
                        dataList.Add(subFuncs);
                        break;
                    case "StandardFunctions":
                        var xmlStdFuncs = new DTMFuncHelperStandardFunctions4CET(element, nsMgr);
                        dataList.Add(xmlStdFuncs);
                        break;
                }
            }
        }
    }
}
