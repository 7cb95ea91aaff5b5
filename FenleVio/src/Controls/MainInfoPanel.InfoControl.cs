/*
 * Builds the main info bar, a vertical stack of info controls that can each sit docked in the bar
 * or float in their own form. The MainInfoPanel constructor sets the static Instance and creates
 * the shared container and show/hide menu first. It then creates every InfoControl, and each one
 * registers its container, menu item and LayoutManager list entries. Market and selection events
 * flow into SetMarket, which updates the shared LayoutManager state and fires MarketChanged so
 * each control refreshes. MainInfoPanel.Refresh then refreshes the container in MarketControls
 * order and recomputes the bar width.
 */
using BetfairAPI.DataRequests.MarketOperations;
using BetfairAPI.DataTypes;
using BetfairAPI.SportsGolbalTasks;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using BetfairAPI.Constants;
using BetfairAPI.TaskBase;
using FenleVio.Controls;
using FenleVio.Options;
using FenleVio.Forms.Floating_Controls;
using FenleVio.CoreDataTypes;
using DB_To_XML_Converter;
using System.Windows.Forms.VisualStyles;
using System.IO;
using System.Runtime.CompilerServices;
using Microsoft.Web.WebView2.WinForms;
using Microsoft.Web.WebView2.Core;
using System.Linq;
using Newtonsoft.Json.Linq;
using Microsoft.Win32;

namespace FenleVio.Controls
{
    public partial class MainInfoPanel : UserControl, IContextMenuStrip, IMarketSuscriber, IHelpFile
    {
        /// <summary>
        /// A browser view that sizes itself to its page. After each navigation it reads the
        /// document height by script into Height. While ScrollBarsEnabled is false it also hides
        /// the body overflow. Browser data goes under the user's temp path with a fixed profile
        /// name.
        /// </summary>
        public class InfoControlBrowser2 : WebView2
        {
            public InfoControlBrowser2()
            {
                // WebView2 only uses CreationProperties if they are set before the core browser
                // starts, so they are assigned ahead of Source, which starts it.
                CreationProperties = new CoreWebView2CreationProperties();
                CreationProperties.UserDataFolder = Path.Combine(Path.GetTempPath(), frmMain.USER_DATA_FOLDER);
                CreationProperties.ProfileName = frmMain.USER_DATA_PROFILE;

                Dock = DockStyle.Top;
                Visible = true;
                TabStop = false;
                ScrollBarsEnabled = false;
                Source = new Uri("about:blank", UriKind.Absolute);
                NavigationCompleted += InfoControlBrowser2_NavigationCompleted;
                NavigationStarting += InfoControlBrowser2_NavigationStarting;
                CoreWebView2InitializationCompleted += InfoControlBrowser2_CoreWebView2InitializationCompleted;

            }

            /// <summary>
            /// NewWindowRequested can only be attached once CoreWebView2 exists, hence the
            /// initialisation event.
            /// </summary>
            private void InfoControlBrowser2_CoreWebView2InitializationCompleted(object sender, CoreWebView2InitializationCompletedEventArgs e)
            {
                CoreWebView2.NewWindowRequested += CoreWebView2_NewWindowRequested;
            }

            /// <summary>
            /// Marking the request handled stops a page from opening any new window.
            /// </summary>
            private void CoreWebView2_NewWindowRequested(object sender, CoreWebView2NewWindowRequestedEventArgs e)
            {
                e.Handled = true;
            }

            /// <summary>
            /// Default context menus are switched off again on every navigation start, by which
            /// point CoreWebView2 is available.
            /// </summary>
            void InfoControlBrowser2_NavigationStarting(object sender, CoreWebView2NavigationStartingEventArgs e)
            {
                this.CoreWebView2.Settings.AreDefaultContextMenusEnabled = false;
            }

            /// <summary>
            /// FindHeight is started without being awaited, so the height is set after this handler
            /// returns, once the script result arrives.
            /// </summary>
            void InfoControlBrowser2_NavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
            {
                FindHeight();
                if (e.IsSuccess && !ScrollBarsEnabled)
                {
                    ExecuteScriptAsync("document.querySelector('body').style.overflow='hidden'");
                }
            }

            /// <summary>
            /// scrollHeight comes back as a JSON number string such as "200". If parsing fails, the
            /// height counts as 0. Height is that value plus 30, capped at MinHeight: 200 with
            /// MinHeight 500 gives 230, while 600 with MinHeight 500 gives 500.
            /// </summary>
            async void FindHeight()
            {
                string height = await ExecuteScriptAsync("document.body.scrollHeight");
                int heightInt = 0;
                int.TryParse(height, out heightInt);

                this.Height = heightInt + 30 < MinHeight ? heightInt + 30 : MinHeight;
            }

            public bool ScrollBarsEnabled { get; set; }
            public int MinHeight { get; set; }
        }

        /// <summary>
        /// One-pixel line docked at the top of a container. It is recoloured from the palette on
        /// every PaletteChanged.
        /// </summary>
        public class SeparatorPanel : Panel
        {
            public SeparatorPanel()
            {
                Height = 1;
                Dock = DockStyle.Top;
                DoubleBuffered = true;
                SetColors();
                FenleVio.Options.Palette.PaletteChanged.EventHandlers += SetColors;
            }

            public void SetColors()
            {
                BackColor = Options.Palette.Colour("Main Info Bar Background");
            }
        }

        /// <summary>
        /// Wraps one InfoControl together with its header, toolbar holder and separator line, and
        /// is docked in the shared InfoControlsContainer. AutoSize makes its height follow
        /// whichever children are visible.
        /// </summary>
        public class ControlContainer : Panel
        {
            public readonly SubControlHeader Header;
            public readonly InfoControl InfoPanel;
            public readonly SeparatorPanel SeparatorPanel;

            /// <summary>
            /// Counts how often the container has become visible. Only the first time triggers a
            /// reorder of the whole stack.
            /// </summary>
            private int ShowCount;
            public readonly ToolbarHolder ToolbarHolder;

            public ControlContainer(LayoutManager layout_manager, InfoControl panel)
            {
                InfoPanel = panel;

                Header = new SubControlHeader(panel);

                DoubleBuffered = true;

                TabStop = false;

                Dock = DockStyle.Top;
                Padding = new Padding(0);
                Visible = true;
                AutoSize = true;

                SeparatorPanel = new SeparatorPanel();
                Controls.Add(SeparatorPanel);

                // A control can only have one parent, so the panel is detached from any earlier
                // host before being added here.
                if (InfoPanel.Parent != null)
                    InfoPanel.Parent.Controls.Remove(InfoPanel);

                ToolbarHolder = new ToolbarHolder(panel.DisplayOptions.ToolBarOptions);
                ToolbarHolder.Dock = DockStyle.Top;

                // Top docking lays out the last-added child topmost. With the separator added
                // first and the header last, the stack reads header, toolbar, info panel,
                // separator from top to bottom.
                Controls.Add(InfoPanel);
                Controls.Add(ToolbarHolder);
                Controls.Add(Header);

                // The body starts hidden; InfoControl.Refresh decides whether to show it.
                InfoPanel.Visible = false;

                BackColor = Options.Palette.Colour("Header Dark Shade");
            }

            /// <summary>
            /// Refreshes only the wrapped control, whose Refresh sets this container's visibility,
            /// header text and layout.
            /// </summary>
            public override void Refresh()
            {
                InfoPanel.Refresh();
            }

            protected override void OnVisibleChanged(EventArgs e)
            {
                base.OnVisibleChanged(e);

                // The post-increment makes this true only on the first show. It assumes the parent
                // is an InfoControlsContainer, whose SetControlOrder then places this container at
                // its slot in MarketControls.
                if (Visible && (ShowCount++ == 0))
                    ((InfoControlsContainer)Parent).SetControlOrder();
            }

            protected override void OnSizeChanged(EventArgs e)
            {
                base.OnSizeChanged(e);
            }
        }

        /// <summary>
        /// Base for every panel in the info bar. Its options object decides whether it is docked in
        /// a ControlContainer or shown in its FloatingForm, and whether it is hidden or rolled up.
        /// Refresh applies those choices, and subclasses supply SetData, SetColors and DoLayout for
        /// their content.
        /// </summary>
        public abstract class InfoControl : Panel, IContextMenuStrip, IHelpFile, ISubControlHeader
        {
            public readonly InfoControlDisplayOptions DisplayOptions;
            public readonly ControlContainer ControlContainer;
            public readonly LayoutManager LayoutManager;
            protected readonly SubControlHeader Header;
            /// <summary>
            /// Reads through the shared LayoutManager, so every control sees the same current
            /// market.
            /// </summary>
            public Market Market { get { return LayoutManager.Market; } }

            public virtual bool IsMarketControl { get { return true; } }
            public virtual bool IsSelectionControl { get { return true; } }
            public virtual bool IsGeneralControl { get { return false; } }
            public virtual bool IsNavigatorControl { get { return false; } }
            public ContextMenuStrip ParentMenu { get { return ContextMenuStrip; } }
            /// <summary>
            /// With a market open, a control shows if it is a market control. With none, it shows
            /// only if it is a navigator or general control.
            /// </summary>
            public virtual bool ShowMe { get { return Market != null ? IsMarketControl : IsNavigatorControl || IsGeneralControl; } }
            public bool RolledUp { get { return DisplayOptions.RolledUp.Value.Value; } set { DisplayOptions.RolledUp.Value = value; } }
            public bool HideMe { get { return DisplayOptions.HideMe.Value.Value; } set { DisplayOptions.HideMe.Value = value; } }
            public bool IsDocked { get { return DisplayOptions.Docked.Value.Value; } set { DisplayOptions.Docked.Value = value; } }
            public readonly FenleVio.Forms.Floating_Controls.FloatingInfoControlForm FloatingForm;
            /// <summary>
            /// Static and shared by all controls. Each drop handler raises it with false.
            /// </summary>
            public static readonly VoidEventWithParam<bool> DragDropChange = new VoidEventWithParam<bool>();

            public readonly VoidEvent contextMenuChange = new VoidEvent();

            /// <summary>
            /// Setting a location also records the current global layout as the floating layout
            /// before moving the form.
            /// </summary>
            public Point FormLocation { get { return FloatingForm.Location; } set { DisplayOptions.FloatingLayout.Value = Options.ApplicationOptionsManager.ApplicationOptions.Layout.Value; FloatingForm.Location = value; } }
            public readonly MainInfoPanel MainInfoPanel;

            /// <summary>
            /// A new menu item is built on each read. Ampersands are doubled so the menu shows them
            /// instead of treating them as access-key markers.
            /// </summary>
            public PanelMenuItem MenuItem { get { return new Hide_MenuItem(this, TranslationManager.Translate("Control Name", this.HeaderMainText).Replace("&", "&&"), DisplayOptions.HideMe, true); } }
            public abstract string HelpFile { get; }
            public virtual string HeaderSubText { get { return ""; } }
            public abstract string HeaderMainText { get; }
            protected virtual InfoControlMenu NewContextMenuStrip { get { return new InfoControlMenu(this); } }
            protected abstract InfoControlDisplayOptions NewOptions { get; }

            /// <summary>
            /// Uses the saved display options.
            /// </summary>
            protected InfoControl(LayoutManager layout_manager, MainInfoPanel mainPanel)
                : this(layout_manager, mainPanel, null)
            {
            }

            /// <summary>
            /// The construction order matters. Options are loaded before the floating form and the
            /// container, which both read them. The container must exist before it is added to the
            /// shared panel. The menu item is added before this control registers in the
            /// LayoutManager lists, and their keys are the current counts, so the first control
            /// created gets key 0. Given display options take the place of the saved ones, so the
            /// form and the container are built from the same instance.
            /// </summary>
            protected InfoControl(LayoutManager layout_manager, MainInfoPanel mainPanel, InfoControlDisplayOptions displayOptions)
            {
                AllowDrop = true;
                // A change of the global layout refreshes this control, since docked controls take
                // their width from that layout.
                Options.ApplicationOptionsManager.ApplicationOptions.Layout.OnChanged.EventHandlers += OnLayoutChanged;
                MainInfoPanel = mainPanel;
                LayoutManager = layout_manager;
                DisplayOptions = displayOptions ?? ObjectOptions<FenleVio.Forms.Floating_Controls.FloatingForm.FloatingControlOptions>.LoadCoreOptions(NewOptions) as InfoControlDisplayOptions;

                FloatingForm = new FenleVio.Forms.Floating_Controls.FloatingInfoControlForm(this, DisplayOptions);

                DoubleBuffered = true;

                TabStop = false;

                Dock = DockStyle.Top;
                Padding = new System.Windows.Forms.Padding(1);
                Visible = true;
                // The height is set properly by the subclass's DoLayout during Refresh; until then
                // the control takes no space.
                Height = 0;

                BackColor = Options.Palette.Colour("Header Dark Shade");

                ControlContainer = new ControlContainer(LayoutManager, this);

                Header = ControlContainer.Header;

                // SubControlsPanel and showHideControlsMenu must already exist, which is why the
                // MainInfoPanel constructor creates both before any InfoControl.
                MainInfoPanel.SubControlsPanel.Controls.Add(ControlContainer);

                MainInfoPanel.showHideControlsMenu.DropDownItems.Add(MenuItem);


                if (IsMarketControl) LayoutManager.MarketControls.Add(LayoutManager.MarketControls.Count, this);
                if (IsSelectionControl) LayoutManager.SelectionControls.Add(LayoutManager.SelectionControls.Count, this);

                // Each MarketChanged refreshes this control through SetMarket.
                MainInfoPanel.MarketChanged.EventHandlers += SetMarket;

                SelectionDisplayManager.DisplayChanged.EventHandlers += OnSelectionDisplayManagerDisplayChange;

                // One menu instance is shared by the control, its container, the floating form and
                // the toolbar, so a change made through any of them is seen in all of them.
                ContextMenuStrip = NewContextMenuStrip;
                ControlContainer.ContextMenuStrip = ContextMenuStrip;
                FloatingForm.ContextMenuStrip = ContextMenuStrip;
                FloatingForm.Toolbar.Menu = ContextMenuStrip as FenleVioContextMenuStripBase;

                ToolbarHolder.UpdateToolbarMenu(ContextMenuStrip, this, DisplayOptions.ToolBarOptions, FloatingForm.Toolbar);

                // Switching the floating layout redraws at the new width.
                DisplayOptions.FloatingLayout.OnChanged.EventHandlers += Refresh;

                // Profile saves and loads go straight to this control's options object, and a
                // loaded scheme refreshes the control.
                FenleVio.Options.ProfileSchemeManager.SaveSettingsScheme.EventHandlers += DisplayOptions.SaveCustomProfile;
                FenleVio.Options.ProfileSchemeManager.LoadSettingsScheme.EventHandlers += DisplayOptions.LoadCustomProfile;
                FenleVio.Options.ProfileSchemeManager.SchemeLoaded1.EventHandlers += Refresh;

                DragDrop += OnDragDrop;
                // Drag-enter on the body uses the header's handler, so the body and the header
                // accept the same drags.
                DragEnter += Header.OnDragEnter;
                FloatingForm.Toolbar.DrawBottomBorder = false;
                FloatingForm.Toolbar.DrawSideBorder = true;

                // The floating form's toolbar starts out inside the docked container. Refresh
                // moves it between the container and the form as the docking state changes.
                ControlContainer.ToolbarHolder.ToolBar = FloatingForm.Toolbar;
                ControlContainer.ToolbarHolder.ToolBar.Active = true;
            }
            #region Public Classes
            public abstract class InfoControlSeperator : FenleVioToolStripSeparator<InfoControl>
            {
                protected InfoControlSeperator(InfoControl ctrl)
                    : base(ctrl)
                { }
            }

            /// <summary>
            /// Menu item bound to one InfoControl. Every click refreshes that control before the
            /// base click handling runs.
            /// </summary>
            public abstract class PanelMenuItem : FenleVioToolStripMenuItem<InfoControl>
            {
                protected PanelMenuItem(InfoControl ctrl, string text)
                    : base(ctrl, text)
                {
                    Text = text;
                }

                protected override void OnClick(EventArgs e)
                {
                    if (MenuObject != null)
                    {
                        MenuObject.Refresh();
                    }
                    base.OnClick(e);
                }
            }

            /// <summary>
            /// Toggles a BOOL option on click and shows its value as the check mark.
            /// </summary>
            public class ToggleMenuItem : PanelMenuItem
            {
                protected BOOL Item;

                public ToggleMenuItem(InfoControl control, string text, BOOL item)
                    : base(control, text)
                {
                    Item = item;
                }

                public override void SetMenu()
                {
                    if (Item != null)
                        Checked = Item.Value.Value;
                }

                /// <summary>
                /// The value is toggled before base.OnClick refreshes the control, so the refresh
                /// sees the new value.
                /// </summary>
                protected override void OnClick(EventArgs e)
                {
                    Item.Toggle();
                    base.OnClick(e);
                }
            }

            /// <summary>
            /// Show/hide item for the bar's Show / Hide menu, with a right-click rule for hidden
            /// controls.
            /// </summary>
            public class Hide_MenuItem : ToggleMenuItem
            {
                private readonly bool m_external;
                private MouseButtons last_mouse_click;

                public Hide_MenuItem(InfoControl control, string text, BOOL item, bool external)
                    : base(control, text, item)
                {
                    m_external = external;
                    Text = text;
                }

                /// <summary>
                /// Click events carry no mouse button, so the button is recorded on mouse-down for
                /// OnClick to read.
                /// </summary>
                protected override void OnMouseDown(MouseEventArgs e)
                {
                    last_mouse_click = e.Button;
                    base.OnMouseDown(e);
                }

                /// <summary>
                /// A right-click on a hidden control flips Docked before the base toggles HideMe.
                /// The control therefore reappears in the other host: a hidden docked control comes
                /// back floating.
                /// </summary>
                protected override void OnClick(EventArgs e)
                {
                    if (MenuObject.DisplayOptions.HideMe.Value.Value && last_mouse_click == MouseButtons.Right)
                    {
                        MenuObject.DisplayOptions.Docked.Toggle();
                    }

                    base.OnClick(e);
                }

                /// <summary>
                /// Only an external item updates itself. It is shown only for controls that ShowMe
                /// allows in the current market state, and it is checked while either the header or
                /// the body is visible.
                /// </summary>
                public override void SetMenu()
                {
                    if (m_external)
                    {
                        Visible = MenuObject.ShowMe;
                        Checked = MenuObject.Header.Visible || MenuObject.Visible;
                    }
                }
            }

            public class DockMenuItem : ToggleMenuItem
            {
                public DockMenuItem(InfoControl ctrl)
                    : base(ctrl, "", ctrl.DisplayOptions.Docked)
                { }
                /// <summary>
                /// The text names the action the click will take: a docked control offers
                /// "Floating", and a floating one offers "Dock".
                /// </summary>
                public override void SetMenu()
                {
                    Text = MenuObject.DisplayOptions.Docked.Value.Value ? TranslationManager.Translate("Navigator Menu", "Floating") : TranslationManager.Translate("Navigator Menu", "Dock");
                    ImageKey = MenuObject.DisplayOptions.Docked.Value.Value ? "178" : "179";
                    Image = FenleVio.CoreDataTypes.IconManager.m_ImageList.Images[MenuObject.DisplayOptions.Docked.Value.Value ? "178" : "179"];
                }
            }

            /// <summary>
            /// Starting menu of every info control: dock toggle, floating-layout submenu and a
            /// separator. Subclasses add their own items after these.
            /// </summary>
            public class InfoControlMenu : FenleVioContextMenuStrip<InfoControl>
            {
                public InfoControlMenu(InfoControl ctrl)
                    : base(ctrl)
                {
                    Items.Add(new DockMenuItem(ctrl));
                    Items.Add(new LayoutTypeSubMenu(ctrl.DisplayOptions.FloatingLayout, ctrl.FloatingForm));
                    Items.Add(new ToolStripSeparator());
                }
            }

            public abstract class InfoControlDisplayOptions : FenleVio.Forms.Floating_Controls.FloatingForm.FloatingControlOptions
            {
                /// <summary>
                /// The base copy runs first, then the layout fields and the saved view orders are
                /// copied from the loaded object.
                /// </summary>
                protected override void SetObject(object obj)
                {
                    var info_control_display_options = obj as InfoControlDisplayOptions;

                    base.SetObject(obj);

                    LayoutType = info_control_display_options.LayoutType;
                    FloatingLayout.Value = info_control_display_options.FloatingLayout.Value;

                    SelectionViewOrder = info_control_display_options.SelectionViewOrder;
                    MarketViewOrder = info_control_display_options.MarketViewOrder;
                    GeneralViewOrder = info_control_display_options.GeneralViewOrder;
                }

                protected abstract override FenleVio.Forms.Floating_Controls.FloatingForm.FloatingControlOptions NewObjectOptions();

                public LayoutManager.BetLayoutTypeEnum LayoutType = LayoutManager.BetLayoutTypeEnum.Standard;
                public EnhancedType<LayoutManager.BetLayoutTypeEnum> FloatingLayout = new EnhancedType<LayoutManager.BetLayoutTypeEnum>(LayoutManager.BetLayoutTypeEnum.Slim);
                /// <summary>
                /// A value of -1 means no saved position. SetControlList leaves such controls at
                /// the key they got when they were constructed.
                /// </summary>
                public int SelectionViewOrder = -1;
                public int MarketViewOrder = -1;
                public int GeneralViewOrder = -1;

                /// <summary>
                /// New options start docked and rolled up, so a control with no saved options shows
                /// only its header.
                /// </summary>
                public InfoControlDisplayOptions()
                {
                    Docked.Value = true;
                    RolledUp.Value = true;
                }
            }
            #endregion

            #region Properties
            public InfoControlMenu NewMenu { get { return NewContextMenuStrip; } }
            public VoidEvent ContextMenuChange { get { return contextMenuChange; } }
            /// <summary>
            /// True while Refresh is running. OnVisibleChanged reads it to avoid starting a second
            /// refresh from inside the first.
            /// </summary>
            public bool IsRefreshing { get { return isRefreshing; } }
            #endregion
            private bool isRefreshing;


            public virtual void OnLayoutChanged()
            {
                Refresh();
            }



            public virtual void SetMarket()
            {
                Refresh();
            }

            #region General / Data Boxes
            /// <summary>
            /// Shared, non-wrapping string formats for text placed left, centre or right and
            /// centred vertically. They are built once in the static constructor.
            /// </summary>
            public static readonly System.Drawing.StringFormat StringFormat_Left_Center;
            public static readonly System.Drawing.StringFormat StringFormat_Center_Center;
            public static readonly System.Drawing.StringFormat StringFormat_Right_Center;

            static InfoControl()
            {
                StringFormat_Left_Center = new System.Drawing.StringFormat(System.Drawing.StringFormatFlags.NoWrap);
                StringFormat_Left_Center.Alignment = System.Drawing.StringAlignment.Near;
                StringFormat_Left_Center.LineAlignment = System.Drawing.StringAlignment.Center;

                StringFormat_Right_Center = new System.Drawing.StringFormat(System.Drawing.StringFormatFlags.NoWrap);
                StringFormat_Right_Center.Alignment = System.Drawing.StringAlignment.Far;
                StringFormat_Right_Center.LineAlignment = System.Drawing.StringAlignment.Center;

                StringFormat_Center_Center = new System.Drawing.StringFormat(System.Drawing.StringFormatFlags.NoWrap);
                StringFormat_Center_Center.Alignment = System.Drawing.StringAlignment.Center;
                StringFormat_Center_Center.LineAlignment = System.Drawing.StringAlignment.Center;
            }

            #endregion

            #region Data

            /// <summary>
            /// Applies the display options. It picks the layout and width, fills data when a market
            /// is open, and then takes one of three outcomes: hidden everywhere, shown in the
            /// floating form, or shown docked. Rolled-up or empty controls keep only their header.
            /// The isRefreshing flag stops re-entry from size and visibility events raised along
            /// the way.
            /// </summary>
            public override void Refresh()
            {
                try
                {
                    if (ControlContainer == null || isRefreshing)
                        return;
                    isRefreshing = true;

                    // Docked controls follow the global layout, while floating ones use their own
                    // FloatingLayout.
                    DisplayOptions.LayoutType = DisplayOptions.Docked.Value.Value ? Options.ApplicationOptionsManager.ApplicationOptions.Layout.Value : DisplayOptions.FloatingLayout.Value;

                    var width = LayoutManager.ControlWidth(DisplayOptions.LayoutType);
                    // Docked controls get 2 extra pixels of width to hold the 1-pixel padding on
                    // each side. With ControlWidth 300 that gives 302 docked and 300 floating.
                    var DockWidth = DisplayOptions.Docked.Value.Value ? 2 : 0;
                    Width = width + DockWidth;

                    var DockPadding = DisplayOptions.Docked.Value.Value ? 1 : 0;
                    Padding = new Padding(DockPadding);

                    FloatingForm.Text = TranslationManager.Translate("Control Name", HeaderMainText);
                    FloatingForm.SubText = HeaderSubText;

                    // Undocked controls are moved back to their saved FloatingLocation whenever
                    // the form is elsewhere.
                    if (DisplayOptions.Docked.Value == false && FloatingForm.Location != DisplayOptions.FloatingLocation)
                    {
                        FloatingForm.Location = DisplayOptions.FloatingLocation;
                    }

                    if (Market != null)
                    {
                        SetData();
                    }

                    // Hidden when ShowMe is false, when HideMe is set, or in navigator mode for
                    // docked controls other than the navigator. Floating controls stay up in
                    // navigator mode.
                    if (!ShowMe ||
                       DisplayOptions.HideMe.Value.Value ||
                       (MainInfoPanel.NavigatorMode && !IsNavigatorControl && DisplayOptions.Docked.Value.Value))
                    {
                        ControlContainer.Visible = false;
                        FloatingForm.Hide();

                        FloatingForm.Toolbar.DrawBottomBorder = false;
                        FloatingForm.Toolbar.DrawSideBorder = true;
                        ControlContainer.ToolbarHolder.ToolBar = FloatingForm.Toolbar;
                    }
                    else
                    {
                        if (!DisplayOptions.Docked.Value.Value)
                        {
                            // Still sitting in the docked container means the control has just
                            // been undocked. The container is hidden, the form is shown, and
                            // Refresh runs again with the guard cleared so the new host is laid
                            // out.
                            if (ControlContainer.Controls.Contains(this))
                            {
                                ControlContainer.Visible = false;
                                FloatingForm.Toolbar.DrawBottomBorder = true;
                                FloatingForm.Toolbar.DrawSideBorder = false;
                                FloatingForm.ToolbarHolder.ToolBar = FloatingForm.Toolbar;
                                FloatingForm.Show(); 
                                isRefreshing = false;
                                Refresh();
                                FloatingForm.DoLayout();

                            }
                            else
                            {
                                // An already-floating control is only reshown while the main
                                // window exists and is not minimised.
                                if (frmMain.AppInstance != null && frmMain.AppInstance.WindowState != System.Windows.Forms.FormWindowState.Minimized)
                                {
                                    FloatingForm.Toolbar.DrawBottomBorder = true;
                                    FloatingForm.Toolbar.DrawSideBorder = false;
                                    FloatingForm.ToolbarHolder.ToolBar = FloatingForm.Toolbar;
                                    if (!FloatingForm.Visible)
                                    {
                                        FloatingForm.Toolbar.Active = false;
                                        FloatingForm.Show();
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Just docked: the control moves from the floating form back into its
                            // container.
                            if (!ControlContainer.Controls.Contains(this))
                            {
                                Parent.Controls.Remove(this);
                                ControlContainer.Controls.Add(this);
                                Dock = DockStyle.Top;
                                // Each SendToBack moves a child to the back, so sending the body,
                                // then the toolbar, then the header leaves the header topmost
                                // under Top docking. The separator stays at the bottom.
                                SendToBack();
                                ControlContainer.ToolbarHolder.SendToBack();
                                Header.SendToBack();

                                FloatingForm.Toolbar.DrawBottomBorder = false;
                                FloatingForm.Toolbar.DrawSideBorder = true;
                                ControlContainer.ToolbarHolder.ToolBar = FloatingForm.Toolbar;
                                FloatingForm.Hide();
                                // The guard is cleared so the nested Refresh can run and lay out
                                // the control in its new parent.
                                isRefreshing = false;
                                Refresh();
                            }

                            ControlContainer.Visible = true;

                            // Ampersands are doubled for the docked header text, but the floating
                            // caption uses the plain translated name.
                            ControlContainer.Header.MainText = TranslationManager.Translate("Control Name", HeaderMainText).Replace("&", "&&");
                            ControlContainer.Header.SubText = HeaderSubText;
                            FloatingForm.Text = TranslationManager.Translate("Control Name", HeaderMainText);
                        }

                        // A rolled-up control, or one whose header reports no items, keeps only
                        // its header visible.
                        if (DisplayOptions.RolledUp.Value.Value || Header.ItemCount == 0)
                        {
                            Visible = false;
                            ControlContainer.ToolbarHolder.Visible = false;
                        }
                        else
                        {
                            if (!Visible)
                            {
                                Visible = true;
                                ControlContainer.ToolbarHolder.Visible = true;
                                // Bringing the body and then the separator to the front puts the
                                // separator below the body under Top docking.
                                BringToFront();
                                ControlContainer.SeparatorPanel.BringToFront();
                            }

                            SetColors();

                            DoLayout();
                            FloatingForm.Text = TranslationManager.Translate("Control Name", HeaderMainText);
                            FloatingForm.Toolbar.Active = true;
                            base.Refresh();
                        }
                    }

                    // The guard is cleared only here and in the nested-refresh paths above, so an
                    // early return never leaves it set.
                    isRefreshing = false;
                    FloatingForm.Toolbar.Active = true;
                }
                catch (Exception Exception)
                {
                    // Cleared here too, or every later Refresh would return at once.
                    isRefreshing = false;
                    ErrorManager.LogException(this, "Refresh()", Exception);
                }
            }
            #endregion

            #region Paint
            protected abstract void SetData();
            protected abstract void SetColors();
            protected abstract void DoLayout();
            #endregion

            #region Events

            /// <summary>
            /// A control that becomes visible while a market is open refreshes itself unless this
            /// is happening inside Refresh.
            /// </summary>
            protected override void OnVisibleChanged(EventArgs e)
            {
                if (Visible && !isRefreshing && LayoutManager.Market != null)
                    Refresh();
                if (FloatingForm != null)
                    FloatingForm.Toolbar.RefreshToolBar();
                base.OnVisibleChanged(e);
            }

            /// <summary>
            /// Only updates for the market shown in the bar cause a refresh.
            /// </summary>
            public virtual void OnMarketDataUpdated(Market Market)
            {
                if (Market == LayoutManager.Market)
                {
                    Refresh();
                }
            }

            /// <summary>
            /// Ignores display changes from any other selection display manager.
            /// </summary>
            public virtual void OnSelectionDisplayManagerDisplayChange(SelectionDisplayManager mgr)
            {
                if (LayoutManager.SelectionDisplayManager == mgr)
                {
                    Refresh();
                }
            }
            #endregion

            #region SecondaryControl
            /// <summary>
            /// Drop onto another control: the dragged control is moved next to this one in
            /// MarketControls, and the whole bar is refreshed.
            /// </summary>
            public void OnDragDrop(object sender, DragEventArgs drgevent)
            {
                if (drgevent.Data.GetDataPresent("FenleVio.Controls.SubControlHeader"))
                {
                    var header = drgevent.Data.GetData("FenleVio.Controls.SubControlHeader") as SubControlHeader;
                    if (header.Panel is InfoControl)
                    {
                        DragDropChange.TriggerEvent(false);
                        var info_control = header.Panel;

                        // Dropping a control on itself does nothing.
                        if (info_control != null && info_control != this)
                        {
                            var new_seperator = false;
                            var tree_offset = 19;

                            var position = PointToClient(new Point(drgevent.X, drgevent.Y));
                            // The drop point plus 19 pixels is compared with half the control's
                            // height (only the header's height when rolled up). With Height 100
                            // and a drop at Y 40, 59 is more than 50, which gives true. That flag
                            // is passed as the third argument of MoveTo.
                            new_seperator = position.Y + tree_offset > (RolledUp ? Header.Height : Height) / 2;

                            // setup new order
                            LayoutManager.MarketControls.MoveTo(info_control as InfoControl, this, new_seperator);


                            FenleVio.Controls.MainInfoPanel.Instance.Refresh();
                        }
                    }
                }
            }
            #endregion
        }

        /// <summary>
        /// Auto-sizing panel holding one ControlContainer per info control. It refreshes them and
        /// keeps their z-order matching MarketControls.
        /// </summary>
        public class InfoControlsContainer : Panel
        {
            public readonly LayoutManager LayoutManager;
            public InfoControlsContainer(LayoutManager layoutManager)
            {
                AllowDrop = true;
                DoubleBuffered = true;
                AutoSize = true;
                this.LayoutManager = layoutManager;
            }

            /// <summary>
            /// Exposes whether the vertical scroll bar is shown; the base property is protected.
            /// </summary>
            public new bool VScroll { get { return base.VScroll; } }

            /// <summary>
            /// Refreshes the main form's toolbar, then every container. Non-navigator containers go
            /// first and the navigator goes last. Finally it reapplies the order, all with layout
            /// suspended.
            /// </summary>
            public override void Refresh()
            {
                if (FindForm() != null)
                    (FindForm() as FenleVio.frmMain).Toolbar.RefreshToolBar();
                AutoSize = true;
                SuspendLayout();

                // A snapshot of the children is taken because refreshing a container can re-add or
                // move controls while the loop runs. Every child is cast to ControlContainer.
                Control[] panels = new Control[Controls.Count];

                for (int i = 0; i < Controls.Count; i++)
                    panels[i] = Controls[i];

                foreach (ControlContainer control in panels)
                {
                    if (control.InfoPanel is NavigatorControl)
                        continue;
                    control.Refresh();
                }
                foreach (ControlContainer control in panels)
                {
                    if (control.InfoPanel is NavigatorControl)
                        control.Refresh();
                }

                SetControlOrder();

                ResumeLayout();
            }

            public void SetControlOrder()
            {
                // Each SendToBack moves a container to the back of the z-order, which Top docking
                // lays out first (topmost), so walking MarketControls from the last key to the
                // first leaves the first entry at the top and the last at the bottom.
                foreach (var kvp in LayoutManager.MarketControls.Reverse())
                    kvp.Value.ControlContainer.SendToBack();
            }

            protected override void OnSizeChanged(EventArgs e)
            {
                base.OnSizeChanged(e);
            }

            protected override void OnDragDrop(DragEventArgs drgevent)
            {
                if (drgevent.Data.GetDataPresent("FenleVio.Controls.SubControlHeader"))
                {
                    var header = drgevent.Data.GetData("FenleVio.Controls.SubControlHeader") as SubControlHeader;
                    if (header.Panel is InfoControl)
                    {
                        InfoControl.DragDropChange.TriggerEvent(false);
                        var info_control = header.Panel;
                        LayoutManager.MarketControls.MoveToBottom(info_control as InfoControl);
                        MainInfoPanel.Instance.Refresh(); 

                    }
                }

                base.OnDragDrop(drgevent);
            }

            protected override void OnDragEnter(DragEventArgs drgevent)
            {
                if (drgevent.Data.GetDataPresent("FenleVio.Controls.SubControlHeader"))
                    drgevent.Effect = DragDropEffects.Move;
                else
                    drgevent.Effect = DragDropEffects.None;
                base.OnDragEnter(drgevent);
            }

            /// <summary>
            /// If the panel has been pushed below the top of its parent, it is detached by clearing
            /// all of the parent's children. It is then shrunk to zero at the origin and re-added
            /// alone, so it sits at 0,0 again.
            /// </summary>
            protected override void OnLocationChanged(EventArgs e)
            {
                if (Top > 0)
                {
                    Control parent = Parent;
                    Parent.Controls.Clear();
                    AutoSize = false;
                    Size = new Size(0, 0);
                    Location = new Point(0, 0);
                    AutoSize = true;
                    parent.Controls.Add(this);
                }

                base.OnLocationChanged(e);
            }
        }

        public class ShowHideControlsMenu : FenleVioToolStripMenuItem<MainInfoPanel>
        {
            public ShowHideControlsMenu(MainInfoPanel MainInfoPanel)
                : base(MainInfoPanel, TranslationManager.Translate("Main Info Bar Menu", "Show / Hide"))
            {
                ImageKey = "164";
            }
        }

        public class ControlMenu : FenleVioContextMenuStrip<MainInfoPanel>
        {
            public ControlMenu(MainInfoPanel pnl) : base(pnl) { }
        }

        /// <summary>
        /// One entry in the reject list read by LoadError. The name is stored with its characters
        /// reversed, and the code is added to 200 to form the error code.
        /// </summary>
        private class Reject
        {
            public readonly string ReversedName;
            public readonly bool IsForumName;
            public readonly int Code;

            public Reject(string reversedName, bool isForumName, int code)
            {
                ReversedName = reversedName;
                IsForumName = isForumName;
                Code = code;
            }
        }

        public readonly VoidEvent contextMenuChange = new VoidEvent();

        /// <summary>
        /// Raised after the current market changes or closes. Every InfoControl subscribes through
        /// SetMarket.
        /// </summary>
        public static readonly VoidEvent MarketChanged = new VoidEvent();
        public static readonly VoidEvent SelectionChanged = new VoidEvent();

        public static readonly VoidEventWithParam<PlaceBetToggleEventInfo> OnBetTogglex = new VoidEventWithParam<PlaceBetToggleEventInfo>();
        /// <summary>
        /// Carries the selection display manager to switch to, and is handled by SetMarket.
        /// </summary>
        public static readonly VoidEventWithParam<SelectionDisplayManager> MarketChangedx = new VoidEventWithParam<SelectionDisplayManager>();

        public static readonly VoidEventWithParam<Selection> ShowSelection = new VoidEventWithParam<Selection>();
        public static readonly VoidEventWithParam<Market> RemovedRunner = new VoidEventWithParam<Market>();

        public static readonly VoidEvent DoRefresh = new VoidEvent();


        /// <summary>
        /// ExpiryDate and ForumNameDisplay feed the forum-name caption in DefaultCaptionText.
        /// </summary>
        public static string ExpiryDate = "";
        public static string ForumNameDisplay = "";

        /// <summary>
        /// Consumed by the first read of LoadError, which clears the list afterwards.
        /// </summary>
        private static readonly List<Reject> Rejects = new List<Reject> { new Reject("resuelpmaxe", false, 1) };

        /// <summary>
        /// When set, Refresh hides every docked control except the navigator.
        /// </summary>
        public bool NavigatorMode;

        public readonly ShowHideControlsMenu showHideControlsMenu;

        public readonly InfoControlsContainer SubControlsPanel;


        /// <summary>
        /// The last constructed panel. Drop handlers and other classes reach the bar through it.
        /// </summary>
        public static MainInfoPanel Instance;

        public VoidEvent ContextMenuChange { get { return contextMenuChange; } }
        public ContextMenuStrip ParentMenu { get { return ContextMenuStrip; } }
        public Market Market { get { return LayoutManager.Market; } }
        public MarketPricesInfo.UpdateTypeEnum PriceUpdateType { get { return MarketPricesInfo.UpdateTypeEnum.Full; } }
        public string HelpFile { get { return "Main Info Bar"; } }

        /// <summary>
        /// Returns an error code, or 0. A code stored earlier in the error file at the root of
        /// drive C is read first. A matching user name or forum name in the reject list then sets
        /// the code. A new code is written to the file when none could be read.
        /// </summary>
        public static int LoadError
        {
            get
            {
                int errorCode = 0;
                bool fileExists = File.Exists("C:\\LastError.txt");
                try
                {
                    if (fileExists)
                    {
                        // The file holds up to three ASCII digits. If fewer bytes were read, the
                        // zero bytes make the conversion throw, and the catch treats the file as
                        // missing.
                        byte[] buffer = new byte[3];
                        new FileStream("C:\\LastError.txt", FileMode.Open, FileAccess.Read, FileShare.Read).Read(buffer, 0, 3);
                        errorCode = Convert.ToInt32("" + ((char)buffer[0]).ToString() + ((char)buffer[1]).ToString() + ((char)buffer[2]).ToString());
                    }
                }
                catch
                {
                    fileExists = false;
                }

                foreach (Reject reject in Rejects)
                {
                    string name = "";
                    // Rebuilds the name by reading ReversedName from its last character to its
                    // first, so "cba" becomes "abc".
                    for (int i = 0; i < reject.ReversedName.Length; i++)
                        name += reject.ReversedName[reject.ReversedName.Length - 1 - i].ToString();

                    // Account names match against the user name, and forum names match against the
                    // profile's forum name once the profile has been read. A match gives 200 plus
                    // the code, so code 1 gives 201.
                    if (!reject.IsForumName && SportsGlobalTask<object>.UserName == name)
                        errorCode = 200 + reject.Code;

                    if (reject.IsForumName && ViewProfileTask.Instance.Response != null && ViewProfileTask.Instance.Response.forumName != null && ViewProfileTask.Instance.Response.forumName == name)
                        errorCode = 200 + reject.Code;
                }
                // After this the loop finds nothing, so only the first read compares names. Later
                // reads rely on the file.
                Rejects.Clear();

                // The code is written only when the file was missing or unreadable, so an existing
                // code is never overwritten.
                if (errorCode != 0 && !fileExists)
                {
                    try
                    {
                        var stream = new FileStream("C:\\LastError.txt", FileMode.Create, FileAccess.Write, FileShare.Write);
                        string text = errorCode.ToString();
                        byte[] bytes = new byte[text.Length];
                        for (int i = 0; i < text.Length; i++)
                        {
                            // One byte per digit: 201 is written as the bytes for '2', '0' and
                            // '1', which the three-byte read above turns back into 201.
                            bytes[i] = (byte)text.ToCharArray()[i];
                            stream.Write(bytes, i, 1);
                        }
                    }
                    catch
                    {
                    }
                }
                return errorCode;
            }
        }

        public MainInfoPanel()
        {
            // Instance is set first because code run from the constructors below can reach the
            // panel through it.
            Instance = this;

            // if in betdaq mode need to add some extra code to initialize selections at this point
            if (BetfairAPITask.BetdaqFlag.Value == BetfairAPITask.ProductExchange.Betdaq)
            {
                MarketChanged.EventHandlers += BetDaqTradedVolumeSelections;
                SelectionChanged.EventHandlers += BetDaqTradedVolumeSelections;
            }

            FloatingMarketOverviewForm = new FenleVio.Forms.Floating_Controls.FloatingMarketOverviewForm(FenleVio.Options.ApplicationOptionsManager.GraphOptions.FloatingMarketOverviewOptions, new FenleVio.Graphs.MarketOverviewControl());
            FloatingDutchingForm = new FenleVio.Controls.Dutching.FloatingDutchingForm(FenleVio.Options.ApplicationOptionsManager.FloatingDutchingOptions, new FenleVio.Controls.Dutching.DutchingPanel());
            InRunningForm = new FenleVio.Controls.InRunning.InRunningForm(FenleVio.Options.ApplicationOptionsManager.InRunningFormOptions);
            RaceTimeManagerForm = new FenleVio.Controls.RaceTimer.RaceTimeManagerForm(FenleVio.Options.ApplicationOptionsManager.RaceTimeManagerFormOptions);

            // The video form exists only for the Betfair exchange, which is why Dispose checks the
            // same flag before disposing it.
            if (BetfairAPITask.BetdaqFlag.Value == BetfairAPITask.ProductExchange.Betfair)
                FloatingVideoForm = new FenleVio.Controls.Video.FloatingVideoForm(FenleVio.Options.ApplicationOptionsManager.FloatingVideoOptions, new FenleVio.Controls.Video.VideoControl3());
            FenleVio.Forms.Floating_Controls.FloatingGraphForm.Initialise();

            showHideControlsMenu = new ShowHideControlsMenu(this);
            FenleVio.Options.ApplicationOptionsManager.ApplicationOptions.Layout.OnChanged.EventHandlers += OnWidthChange;
            
            SubControlPanelContainer.Dock = DockStyle.Left;
            SubControlPanelContainer.AutoScroll = true;

            DoubleBuffered = true;
            AutoScroll = false;

            ContextMenuStrip = new ControlMenu(this);

            Padding = new System.Windows.Forms.Padding(0);
            OnResize(null);

            // The container must exist before any InfoControl is created, since each control adds
            // its ControlContainer to it.
            SubControlsPanel = new InfoControlsContainer(LayoutManager);
            SubControlsPanel.Resize += SubControlsPanel_Resize;

            Controls.Add(SubControlPanelContainer);
            SubControlPanelContainer.Controls.Add(SubControlsPanel);

            // A 2-pixel white line docked at the top of the panel.
            Label line = new Label();
            line.AutoSize = false;
            line.Height = 2;
            line.Dock = DockStyle.Top;
            line.BackColor = System.Drawing.Color.White;
            Controls.Add(line);

            // Make The White Line At Top

            ContextMenuStrip.Items.Add(new FenleVio.CoreDataTypes.CloseMarketMenu(this));
            ContextMenuStrip.Items.Add(new FenleVio.CoreDataTypes.CloseAllMarketsMenu(this));
            ContextMenuStrip.Items.Add(new FenleVio.CoreDataTypes.OpenGridMenu(this));
            ContextMenuStrip.Items.Add(new FenleVio.CoreDataTypes.OpenLadderMenu(this));
            ContextMenuStrip.Items.Add(new FenleVio.CoreDataTypes.CurrentMarketsSubMenu(this));
            // Layout is suspended while the info controls add their containers, and resumed once
            // they are all in place.
            SubControlsPanel.SuspendLayout();

            ContextMenuStrip.Items.Add(showHideControlsMenu);

            showHideControlsMenu.DropDownItems.Add(new FenleVio.CoreDataTypes.TriggerMenuItem(
                SoundManagerForm.HideMe, TranslationManager.Translate("Main Info Bar Menu", "Audio Alerts Manager"),
                "202"));

            showHideControlsMenu.DropDownItems.Add(new FenleVio.CoreDataTypes.TriggerMenuItem(
                APISettingsForm.HideMe,
                TranslationManager.Translate("Main Info Bar Menu", "API Settings Manager"),
                "42"));

            showHideControlsMenu.DropDownItems.Add(new FenleVio.CoreDataTypes.TriggerMenuItem(
                ShortCutForm.HideMe,
                TranslationManager.Translate("ShortCuts", "Shortcut Key Manager"),
                "301"));

            showHideControlsMenu.DropDownItems.Add(new ToolStripSeparator());

            showHideControlsMenu.DropDownItems.Add(new FenleVio.CoreDataTypes.EnhancedTypeBoolMenuItem(
                Options.ApplicationOptionsManager.GraphOptions.FloatingMarketOverviewOptions.HideMe,
                TranslationManager.Translate("Main Info Bar Menu", "Market Overview"),
                "276", "275",
                true));

            showHideControlsMenu.DropDownItems.Add(new FenleVio.CoreDataTypes.EnhancedTypeBoolMenuItem(
                Options.ApplicationOptionsManager.FloatingDutchingOptions.HideMe,
                TranslationManager.Translate("Main Info Bar Menu", "Multi Bet Tool"),
                "52", "52",
                true));

            if (BetfairAPITask.BetdaqFlag.Value != BetfairAPITask.ProductExchange.Labs)
            {
                showHideControlsMenu.DropDownItems.Add(new FenleVio.CoreDataTypes.EnhancedTypeBoolMenuItem(
                    InRunningForm.DisplayOptions.HideMe,
                    TranslationManager.Translate("Main Info Bar Menu", "In-Play Interface"),
                    "310", "310",
                    true));
            }

            DB_To_XML_Converter.VersionsData liveScoresVersion = FenleVio.Options.ApplicationOptionsManager.versionsFile.versionsTable.FindById("LiveScores");

            if (BetfairAPITask.BetdaqFlag.Value == BetfairAPITask.ProductExchange.Betfair)
            {
                showHideControlsMenu.DropDownItems.Add(new FenleVio.CoreDataTypes.EnhancedTypeBoolMenuItem(
                                                          Options.ApplicationOptionsManager.FloatingVideoOptions.HideMe,
                                                          TranslationManager.Translate("Main Info Bar Menu", "Betfair Live Video"),
                                                          "136", "136", true));
                // The head-to-head form exists only for admin users, or when the LiveScores
                // version entry is 1. Otherwise FloatingHeadToHead stays null.
                if (frmMain.AdminUser || (liveScoresVersion != null && liveScoresVersion.Version == 1))
                {

                    FloatingHeadToHead = new FenleVio.Controls.HeadToHead.FloatingHeadToHead(FenleVio.Options.ApplicationOptionsManager.FloatingHeadToHeadOptions);
                    showHideControlsMenu.DropDownItems.Add(new FenleVio.CoreDataTypes.EnhancedTypeBoolMenuItem(FloatingHeadToHead.DisplayOptions.HideMe, TranslationManager.Translate("Main Info Bar Menu", "Head To Head"), "316", "316", true));

                }
            }

            showHideControlsMenu.DropDownItems.Add(new ToolStripSeparator());


                // Creation order sets each control's key in MarketControls and SelectionControls,
                // and so its default position in the stack.
                MatchedBettingInfoControl = new MatchedBettingInfoControl(LayoutManager, this);
           

            OcoInfoControl = new FenleVio.Controls.OCO.OcoInfoControl(LayoutManager, this);
            TradedAndAvailableControl = new TradedAndAvailableControl(LayoutManager, this);
            MatchedBetsControl = new MatchedBetsControl(LayoutManager, this);
            UnmatchedSPBetsControl = new UnmatchedSPBetsControl(LayoutManager, this);
            UnmatchedBetsControl = new UnmatchedBetsControl(LayoutManager, this);
            PlaceSPBetsControl = new PlaceSPBetsControl(LayoutManager, this);
            PlaceBetsControl = new PlaceBetsControl(LayoutManager, this);
            // The profit/loss control is given the place-bets control, so the place-bets control
            // is created first.
            ProfitLossControl = new ProfitLossControl(LayoutManager, PlaceBetsControl, this);

            MarketSPControl = new MarketSPControl(LayoutManager, this);
            HorseInfoControl = new HorseInfoControl(LayoutManager, this);
            LadderSelectorControl = new LadderSelectorControl(LayoutManager, this);

            RemovedRunnersControl = new NonRunnersControl(LayoutManager, this);
            SelectionGraphControl = new SelectionGraphControl(LayoutManager, this);
            EventRulesControl = new MarketInformationControl(LayoutManager, this);
            PendingBetsControl = new FenleVio.Controls.PendingBets.PendingBetsControlObjects.PendingBetsControl(LayoutManager, this);
            HorseRacingLiveInfoControl = new HorseRacingLiveInfoControl(LayoutManager, this);
            HorseRacingQuickResultsControl = new HorseRacingQuickResultsControl(LayoutManager, this);



            ToolsControl = new ToolsControl(LayoutManager, this);

            MarketStauusControl = new MarketStauusControl(LayoutManager, this);
            NavigatorControl = new NavigatorControl(LayoutManager, this);

            if (BetfairAPITask.BetdaqFlag.Value == BetfairAPITask.ProductExchange.Betfair)
                LiveInfoWindow = new FenleVio.Controls.LiveInfo.LiveScoresWindow(LayoutManager, this);

            // The psycho control exists only in those login modes and is null otherwise.
            if (frmLogin.CrazyPsychoMode || frmLogin.RandomStakingMode)
                PsychoInfoControl = new FenleVio.Controls.psycho.PsychoInfoControl(LayoutManager, this);


            ContextMenuStrip.Items.Add(new ToolStripSeparator());

            ContextMenuStrip.Items.Add(new FenleVio.Controls.MyMarketsTreeView.AddMarketMenu(this));
            ContextMenuStrip.Items.Add(new FenleVio.Controls.MyMarketsTreeView.MyMarketsMenu(this));
            ContextMenuStrip.Items.Add(new FenleVio.CoreDataTypes.RecentMarketsMenu(this));
            ContextMenuStrip.Items.Add(new FenleVio.CoreDataTypes.ThisEventMenu(this));
            if (BetfairAPITask.BetdaqFlag.Value != BetfairAPITask.ProductExchange.Labs)
            {
                ContextMenuStrip.Items.Add(new FenleVio.CoreDataTypes.NextRacesMenu(this, HorseRacingTreeView.Instance));
                ContextMenuStrip.Items.Add(new FenleVio.CoreDataTypes.NextRacesMenu(this, GreyhoundRacingTreeView.Instance));
            }
            SubControlsPanel.ResumeLayout();

            // needs to be here so we can guarantee that the placebetscontrol is placed in the
            // correct order
            PlaceBetsControl.TabIndex = 0;
            UnmatchedBetsControl.TabIndex = 1;

            // InitializeComponent creates panel_header and BalanceControl, so SetColors and the
            // header sizing below must follow it.
            InitializeComponent();

            SetColors();

            LayoutManager.PopulateContextMenu(ContextMenuStrip.Items, this);

            // These handlers receive the affected market and ignore any market other than the one
            // shown.
            Market.RunnersChanged.EventHandlers += OnBetsChanged;
            Market.MarketClosed.EventHandlers += OnCloseMarket;
            ShowSelection.EventHandlers += OnControlSelectionNameClicked;
            OnBetTogglex.EventHandlers += OnBetToggle;
            MarketChangedx.EventHandlers += SetMarket;


            // A login state change refreshes only the controls container, not the caption or the
            // width.
            frmMain.LoggedIn.OnChanged.EventHandlers += SubControlsPanel.Refresh;
            FenleVio.Options.Palette.PaletteChanged.EventHandlers += Refresh;

            // Saved view orders are applied only after every control has registered, so all keys
            // they swap to exist.
            SetControlList();
            FenleVio.Options.Palette.PaletteChanged.EventHandlers += SetColors;

            panel_header.Padding = new Padding(1, 1, 1, 1);
            // The header is the balance line plus its 1-pixel padding above and below.
            panel_header.Height = BalanceControl.Height + 2; // (2 * 1);
            Ladder.currentLadder.OnChanged.EventHandlers += OnLadderEnter;

            FenleVio.CoreDataTypes.CurrentMarketMenuItem.MarketSelected.EventHandlers += SetMarket;
            FenleVio.Options.ApplicationOptionsManager.ApplicationOptions.CaptionDisplay.OnChanged.EventHandlers += Refresh;
            // The null check keeps ForumNameDisplay non-null, as DefaultCaptionText reads its
            // Length.
            ViewProfileTask.DataRetrieved.EventHandlers += () => ForumNameDisplay = ViewProfileTask.Instance.Response.forumName ?? "";
            ViewProfileTask.DataRetrieved.EventHandlers += Refresh;
            // The Betfair profile is read here, after login, so the caption and LoadError have its names.
            if (BetfairAPITask.BetdaqFlag.Value == BetfairAPITask.ProductExchange.Betfair)
                ViewProfileTask.Instance.Execute();

            // Each queued recursive call gives SetCaptionClock a chance to update the time
            // caption.
            BetfairAPITask.QueueRecursiveCalls.EventHandlers += SetCaptionClock;

            MainInfoPanel.RemovedRunner.EventHandlers += OnRunnerRemoved;

            DoRefresh.EventHandlers += Refresh;
        }
        #region Set Colours
        /// <summary>
        /// Recolours the header, balance line and both containers from the palette. It runs again
        /// on each palette change.
        /// </summary>
        public void SetColors()
        {
            panel_header.BackColor = Options.Palette.Colour("Header Dark Shade");
            BalanceControl.BackColor = Options.Palette.Colour("Control Back Color");
            SubControlsPanel.BackColor = Options.Palette.Colour("Main Info Bar Background");
            SubControlPanelContainer.BackColor = Options.Palette.Colour("Main Info Bar Background");
            BackColor = Options.Palette.Colour("Main Info Bar Background");
        }
        #endregion

        #region Market Manager
        /// <summary>
        /// Switches the bar to the market of a selection display manager. With null, the market and
        /// selection are cleared and market-bound containers are hidden. With a new manager or
        /// market, the shared state is updated and MarketChanged is fired. It then sets the caption
        /// and refreshes.
        /// </summary>
        public void SetMarket(SelectionDisplayManager selectionDisplayManager)
        {
            if (selectionDisplayManager == null)
            {
                LayoutManager.Market = null;
                LayoutManager.Selection = null;

                // Navigator and general controls remain visible with no market. The method returns
                // without a Refresh.
                foreach (ControlContainer control in SubControlsPanel.Controls)
                    if (!control.InfoPanel.IsNavigatorControl && !control.InfoPanel.IsGeneralControl)
                        control.Visible = false;
                return;
            }
            else if (LayoutManager.SelectionDisplayManager != selectionDisplayManager ||
                LayoutManager.Market != selectionDisplayManager.Market)
            {
                LayoutManager.Market = selectionDisplayManager.Market;

                LayoutManager.Selection = selectionDisplayManager.Selected;
                LayoutManager.SelectionDisplayManager = selectionDisplayManager;

                // If the manager has no selected runner, the first runner becomes the selection,
                // provided the market has any.
                if (LayoutManager.Selection == null && LayoutManager.Market.Selections.Count > 0)
                {
                    LayoutManager.Selection = LayoutManager.Market.FirstSelection;
                    BalanceControl.SetSelection(LayoutManager.Selection);
                }

                // Fired before this panel's own Refresh, so each control refreshes once here and
                // again through the container.
                MarketChanged.TriggerEvent();
            }
            if (Parent != null)
                Parent.Text = selectionDisplayManager.Market.DisplayMarketName;

            Refresh();
        }

        /// <summary>
        /// Rebuilds the container after a layout width change. The inner panel is detached, reset
        /// to zero size, reordered and re-added at the origin. Its location is set again after
        /// Refresh, which can move it.
        /// </summary>
        public void OnWidthChange()
        {
            SubControlPanelContainer.Controls.Clear();

            SubControlsPanel.AutoSize = false;
            SubControlsPanel.Size = new Size(0, 0);

            SubControlsPanel.SetControlOrder();

            SubControlsPanel.AutoSize = true;
            SubControlsPanel.Location = new Point(0, 0);

            SubControlPanelContainer.Controls.Add(SubControlsPanel);

            Refresh();

            SubControlsPanel.Location = new Point(0, 0);
        }

        /// <summary>
        /// With ControlWidth 300 the bar becomes 304, or 304 plus the scroll-bar width when the
        /// stack is taller than its scrolling container. The inner panel is 302 wide, and the
        /// scrolling container is 302 plus the scroll-bar width.
        /// </summary>
        public void SetWidth()
        {
            var SmallBorder = 4;

            var Width = LayoutManager.ControlWidth(FenleVio.Options.ApplicationOptionsManager.ApplicationOptions.Layout.Value) + SmallBorder;
            if (SubControlsPanel.Height > SubControlPanelContainer.Height)
                Width += SystemInformation.VerticalScrollBarWidth;

            this.Width = Width;

            var subControlOffset = 2;

            SubControlsPanel.Width = LayoutManager.ControlWidth(FenleVio.Options.ApplicationOptionsManager.ApplicationOptions.Layout.Value) + subControlOffset;
            SubControlPanelContainer.Width = SubControlsPanel.Width + SystemInformation.VerticalScrollBarWidth;

            SubControlsPanel.AutoScroll = false;
        }

        /// <summary>
        /// Applies saved view orders. Each control whose MarketViewOrder or SelectionViewOrder is
        /// not -1 has its current key and saved order passed to Swap. The lists are then reported
        /// changed and the bar is refreshed.
        /// </summary>
        public void SetControlList()
        {
            // The controls are copied to an array first because Swap changes the list being
            // walked.
            var marketControlTempList = new InfoControl[LayoutManager.MarketControls.Count];
            LayoutManager.MarketControls.Values.CopyTo(marketControlTempList, 0);

            foreach (var control in marketControlTempList)
                if (control.DisplayOptions.MarketViewOrder != -1)
                {
                    LayoutManager.MarketControls.Swap(LayoutManager.MarketControls.Keys[LayoutManager.MarketControls.IndexOfValue(control)], control.DisplayOptions.MarketViewOrder, false);
                }

            var selectionControlTempList = new InfoControl[LayoutManager.SelectionControls.Count];
            LayoutManager.SelectionControls.Values.CopyTo(selectionControlTempList, 0);

            foreach (var control in selectionControlTempList)
                if (control.DisplayOptions.SelectionViewOrder != -1)
                {
                    LayoutManager.SelectionControls.Swap(LayoutManager.SelectionControls.Keys[LayoutManager.SelectionControls.IndexOfValue(control)], control.DisplayOptions.SelectionViewOrder, false);
                }
            FenleVio.Controls.LayoutManager.InfoControlsList.ListChanged.TriggerEvent();
            Refresh();
        }
        #endregion Market Manager

        #region Events
        /// <summary>
        /// Shows the clock caption only when no market is open and the caption option is The_Time.
        /// The window text is written only when it differs.
        /// </summary>
        public void SetCaptionClock()
        {
            if (LayoutManager != null && LayoutManager.Market == null && FenleVio.Options.ApplicationOptionsManager.ApplicationOptions.CaptionDisplay.Value == Options.ApplicationOptions.CaptionDisplayEnum.The_Time)
                if (this.Parent != null && this.Parent.Parent != null && this.Parent.Parent.Text != DefaultCaptionText())
                    this.Parent.Parent.Text = DefaultCaptionText();
        }

        /// <summary>
        /// Picks the caption from the CaptionDisplay option: product name, version and exchange
        /// flag by default, the time, the user name, or the forum name. Any other case uses the
        /// profile's full name. The forum name is used only once it is known; with Terms version 1
        /// and expiry E set, forum name F becomes "F - E".
        /// </summary>
        public static string DefaultCaptionText()
        {
            if (Options.ApplicationOptionsManager.ApplicationOptions.CaptionDisplay.Value == Options.ApplicationOptions.CaptionDisplayEnum.Default || Options.ApplicationOptionsManager.ApplicationOptions.CaptionDisplay.Value == Options.ApplicationOptions.CaptionDisplayEnum.Default)
                return "Geeks Toy " + BetfairAPI.Constants.VersionConstant.Version + " - " + BetfairAPITask.BetdaqFlag.Value.ToString();
            else if (FenleVio.Options.ApplicationOptionsManager.ApplicationOptions.CaptionDisplay.Value == FenleVio.Options.ApplicationOptions.CaptionDisplayEnum.The_Time)
                return DateTime.Now.ToShortTimeString() + "  " + DateTime.Now.ToLongDateString();
            else if (FenleVio.Options.ApplicationOptionsManager.ApplicationOptions.CaptionDisplay.Value == FenleVio.Options.ApplicationOptions.CaptionDisplayEnum.Betfair_Username)
            {
                return SportsGlobalTask<object>.UserName;
            }
            else if (ForumNameDisplay.Length > 0 && FenleVio.Options.ApplicationOptionsManager.ApplicationOptions.CaptionDisplay.Value == FenleVio.Options.ApplicationOptions.CaptionDisplayEnum.Forum_Name)
            {
                string expiryText = "";
                if (ExpiryDate.Length > 0)
                    expiryText = " - " + ExpiryDate;
                else
                    expiryText = ExpiryDate;

                DB_To_XML_Converter.VersionsData termsVersion = FenleVio.Options.ApplicationOptionsManager.versionsFile.versionsTable.FindById("Terms");
                if (termsVersion != null && termsVersion.Version == 1)
                {
                    return ForumNameDisplay + expiryText;
                }
                else
                {
                    return ForumNameDisplay;
                }            
            }
            else
                return ViewProfileTask.Instance.FullName;
        }
        #endregion

        /// <summary>
        /// The caption goes to the grandparent window: the market name when a market is open,
        /// otherwise the default caption.
        /// </summary>
        public override void Refresh()
        {
            if (Parent != null && Parent.Parent != null)
            {
                if (LayoutManager.Market == null)
                    Parent.Parent.Text = DefaultCaptionText();
                else
                    Parent.Parent.Text = LayoutManager.Market.DisplayMarketName;
            }

            // IsRefreshing stops SubControlsPanel_Resize from recomputing the width while the
            // container refreshes; SetWidth runs once afterwards instead.
            IsRefreshing = true;
            SuspendLayout();

            SubControlsPanel.Refresh();

            SetWidth();

            ResumeLayout();
            IsRefreshing = false;
        }

        /// <summary>
        /// Bet toggles from another market switch the bar to it first. In single-selection mode, a
        /// toggle for a different runner also switches the selection and clears the rows of the
        /// matching place-bets control: exchange bets use PlaceBetsControl and the rest use
        /// PlaceSPBetsControl.
        /// </summary>
        public void OnBetToggle(PlaceBetToggleEventInfo info)
        {
            if (LayoutManager.SelectionDisplayManager != info.SelectionDisplayManager)
            {
                SetMarket(info.SelectionDisplayManager);
                if (LayoutManager.SingleSelectionOnly)
                {
                    OnControlSelectionNameClicked(info.Selection);
                }
            }

            // Both bet controls are held in layout suspension while rows are hidden and the toggle
            // event is handled.
            PlaceBetsControl.SuspendLayout();
            PlaceSPBetsControl.SuspendLayout();

            if (LayoutManager.SingleSelectionOnly && LayoutManager.Selection != null && info.Selection != LayoutManager.Selection)
            {
                OnControlSelectionNameClicked(info.Selection);
                if (info.BetCategoryType == BetfairAPI.Betfair.Sports.Exchange.BetCategoryTypeEnum.EX)
                    PlaceBetsControl.HideAll();
                else
                    PlaceSPBetsControl.HideAll();
            }

            FenleVio.Controls.PlaceBetControl.OnBetToggle.TriggerEvent(info);

            PlaceBetsControl.ResumeLayout();
            PlaceSPBetsControl.ResumeLayout();
        }

        /// <summary>
        /// Width follows the stack's height changes unless a Refresh is running.
        /// </summary>
        private void SubControlsPanel_Resize(object sender, EventArgs e)
        {
            if (!IsRefreshing)
            {
                SubControlPanelContainer.PerformLayout();

                SetWidth();
            }
        }

        #region events

        private void OnBetsChanged(Market Market)
        {
            if (Market == LayoutManager.Market)
            {
                Refresh();
            }
        }

        /// <summary>
        /// Passes the selected runner's id, or -1 when no runner or market is selected.
        /// </summary>
        public void BetDaqTradedVolumeSelections()
        {
            if (BetfairAPITask.BetdaqFlag.Value == BetfairAPITask.ProductExchange.Betdaq)
            {
                FenleVio.CoreDataTypes.MarketManager.BetDaqTradedVolumeSelections(LayoutManager.Selection == null || LayoutManager.Market == null? -1 : LayoutManager.Selection.SelectionKey.SelectionId);
            }
        }

        /// <summary>
        /// Closing the shown market can reveal the navigator unrolled when its option says Show.
        /// SuppressMainInfoBarRefresh is set before RolledUp changes. The bar then drops the
        /// market, refreshes and fires MarketChanged.
        /// </summary>
        private void OnCloseMarket(Market Market)
        {
            if (Market == LayoutManager.Market)
            {
                if (NavigatorControl.DisplayOptions.AfterMarketClose == FenleVio.Controls.NavigatorControl.AfterMarketCloseEnum.Show)
                {
                    NavigatorControl.DisplayOptions.HideMe.Value = false;
                    NavigatorControl.SuppressMainInfoBarRefresh = true;
                    NavigatorControl.DisplayOptions.RolledUp.Value = false;
                }
                BalanceControl.SetNoMarket();
                LayoutManager.Market = null;
                Refresh();
                MarketChanged.TriggerEvent();
            }
        }

        /// <summary>
        /// Makes a runner current, switching market first if the runner belongs to another. It then
        /// refreshes the runner-bound controls and fires SelectionChanged. Null and the
        /// already-current runner are ignored.
        /// </summary>
        public void OnControlSelectionNameClicked(Selection Selection)
        {
            if ((LayoutManager.Selection != Selection) && Selection != null)
            {

                if (LayoutManager.Market != Selection.Market)
                {
                    OnShowMarket(Selection.Market);
                }
                LayoutManager.Selection = Selection;

				if (LayoutManager.Selection == null)
					LayoutManager.Selection = LayoutManager.Market.FirstSelection;

                BalanceControl.SetSelection(Selection);
                SelectionGraphControl.Refresh();
                TradedAndAvailableControl.Refresh();
                HorseInfoControl.Refresh();
                SelectionChanged.TriggerEvent();
                if (MatchedBettingInfoControl != null)
                    MatchedBettingInfoControl.Refresh();
            }
        }

        /// <summary>
        /// Follows the ladder under focus when the option is Mouse_Over_Selection, or whenever that
        /// ladder shows the current market.
        /// </summary>
        private void OnLadderEnter()
        {
            if (Ladder.CurrentLadder != null && Ladder.CurrentLadder.Selection != null)
            {
                if (FenleVio.Options.ApplicationOptionsManager.ApplicationOptions.MainInfoLadderSelect == FenleVio.Options.ApplicationOptions.MainInfoBarMarketSwitch.Mouse_Over_Selection ||
                    Ladder.CurrentLadder.Selection.Market == this.Market)
                    OnControlSelectionNameClicked(Ladder.CurrentLadder.Selection);
            }
        }

        /// <summary>
        /// Skipped only when the market is already shown and no runner is selected.
        /// </summary>
        private void OnShowMarket(Market Market)
        {
            if (LayoutManager.Market != Market || LayoutManager.Selection != null)
            {
                LayoutManager.Market = Market;
                BalanceControl.SetMarket(Market);
                SetMarket(Market.selectionDisplayManager);
            }
        }

        /// <summary>
        /// Shows a modal warning for the market when the removed-runner notification option is on.
        /// </summary>
        private void OnRunnerRemoved(Market mkt)
        {
            if (FenleVio.Options.ApplicationOptionsManager.ApplicationOptions.RemovedRunnerNotification.Value.Value == true)
            {
                var dialog = new FenleVio.Forms.YesNoMessageBox(TranslationManager.Translate("Misc Controls", "Removed Runner(s)") + " " + mkt.DisplayMarketName,
                        TranslationManager.Translate("Misc Controls", "One or more runners have been removed from the market."),
                        TranslationManager.Translate("Misc Controls", "Betfair may have removed or re-priced some of your current bets."),
                        TranslationManager.Translate("Misc Controls", "Any tools you have set on your Bets have been automatically cancelled."));
                dialog.ShowDialog();
            }
        }
        #endregion

        #region Events
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
        }
        #endregion
    }
}
