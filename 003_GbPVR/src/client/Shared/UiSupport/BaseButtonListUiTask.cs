/*
 * Draws a screen that pairs a vertical column of skin-placed buttons with a UiList content widget,
 * and moves keyboard focus between the two groups. Activate calls initialise on first use.
 * initialise reads skin.xml from getSkinSubdirectory, lays out one UiButton per getButtonList
 * entry and builds the list, which subclasses fill through PopulateListWidget and act on through
 * handleCommand. Each frame, GetRenderList gathers the elements, records the button hit rectangles
 * that OnUiClick tests, and advances the activate or deactivate animation until state settles on
 * Active or Inactive. While a popup is set, it takes keys, clicks and rendering. SetMMCViewMode
 * and SetNormalViewMode swap the skin file and rebuild the list.
 */
using System;
using System.Collections.Generic;
using GBPVR.Public;
using System.Drawing;
using System.Collections;
using System.Xml;
using System.Windows.Forms;
using System.Drawing.Imaging;
using GBPVRX2.UiSupport;

namespace GBPVRX2
{
    public class BaseButtonListUiTask : IUiTask, IMenuTask, UiList.CommandCallback, IExtendedKeyProcessing
    {
        // Identify some important types
        public enum State { Activating, Active, Deactivating, Inactive };
        /// <summary>
        /// ZoomThrough scales element rectangles and fades alpha during a transition; FadeThrough
        /// changes only alpha.
        /// </summary>
        protected enum AnimationType { ZoomThrough, FadeThrough };
        /// <summary>
        /// Controls means the button column has focus and gets keys; Content means the UiList does.
        /// </summary>
        protected enum ControlGroupSelection { Controls, Content };
        /// <summary>
        /// While true, GetRenderList neither draws nor registers the buttons, so only the list and
        /// any popup are shown or clickable.
        /// </summary>
        protected bool mmcMode;


        // members for initialisation
        public State state = State.Inactive;
        /// <summary>
        /// Set in initialise from the skin's "SwitchScreen" animation type; anything other than
        /// "FadeThrough" gives ZoomThrough.
        /// </summary>
        protected AnimationType animationType;
        /// <summary>
        /// Length of a transition, in the same units as SkinHelper2.GetAnimationTime; initialise
        /// lowers it to 0.2 for FadeThrough.
        /// </summary>
        protected double animationDuration = 0.3;
        /// <summary>
        /// Set by Activate after the first initialise; Reinitialise does nothing until this is
        /// true.
        /// </summary>
        protected bool initialised;
        private IPluginHelper pluginHelper;
        private Image taskImage;
        protected ControlGroupSelection currentGroupSelection = ControlGroupSelection.Controls;
        
        //members related to the menu display
        private GBPVRUiElement screenNameElement;
        /// <summary>
        /// Index into buttonList of the focused button; Activate resets it to 0 and Up/Down wrap it
        /// around both ends.
        /// </summary>
        private int selectedIndex;
        /// <summary>
        /// Null while the list has focus or after Deactivate; otherwise the button that is
        /// currently highlighted.
        /// </summary>
        private UiButton activeButton;
        /// <summary>
        /// Maps each button's image rectangle to its UiButton. GetRenderList rebuilds it every
        /// frame, so clicks are tested against the last drawn layout.
        /// </summary>
        protected Hashtable clickableRegions;
        protected ArrayList buttonList;
        protected ArrayList renderList;
        protected UiList uiList;
        protected SkinHelper2 skinHelper2;
        /// <summary>
        /// When the skin defines "InsetRect", the inset is shown there on the first render after
        /// activation; otherwise it is hidden.
        /// </summary>
        protected bool hasInsetRect;
        protected RectangleF insetRect;               
       
        //members to track the animation time
        protected double animationStartTime;
        /// <summary>
        /// Set by Activate so that the next GetRenderList shows or hides the inset exactly once.
        /// </summary>
        private bool firstRenderAfterActivate;

        //popup menu support
        protected IMenuTask activePopup;

        protected BaseButtonListUiTask()
            : base()
        {
            pluginHelper = PluginHelperFactory.getPluginHelper();
        }

        /// <summary>
        /// Default column is a single "Main Menu" button, which the default handleCommand maps to
        /// returning to the main menu.
        /// </summary>
        protected virtual string[] getButtonList()
        {
            string[] buttonList = new string[1];
            buttonList[0] = "Main Menu";
            return buttonList;
        }

        /// <summary>
        /// Hook run right after every new UiList is created (initialise and both view-mode
        /// switches), so subclasses refill the items each time.
        /// </summary>
        protected virtual void PopulateListWidget()
        {

        }

	    /// <summary>
	    /// Receives the label of the chosen button, from Enter or a click; labels not listed here
	    /// are ignored.
	    /// </summary>
	    protected virtual void handleCommand(string command)
	    {
		    switch(command)
		    {
		    case "Main Menu":
			    PluginHelperFactory.getPluginHelper().ReturnToMainMenu();
			    break;
		    }
	    }

        protected void activateControls()
        {
        }

        /// <summary>
        /// Disposes the old popup only when it differs from the new one and is an IUiPopup, so
        /// setting the same popup again keeps it alive; null closes the popup.
        /// </summary>
        protected virtual void setPopup(IMenuTask popup)
        {
            if (activePopup != popup)
            {
                if (activePopup is IUiPopup)
                {
                    ((IUiPopup)activePopup).Dispose();
                }
            }
            activePopup = popup;
        }

        /// <summary>
        /// Rebuilds the skin, buttons, screen name, animation settings, inset and list; it can run
        /// again through Reinitialise.
        /// </summary>
        protected virtual void initialise()
        {
            taskImage = null;
            string currentDir = System.IO.Directory.GetCurrentDirectory();
            if (!currentDir.EndsWith("\\"))
                currentDir += "\\";
            skinHelper2 = new SkinHelper2(this.getSkinSubdirectory() + @"\skin.xml");

            // Marks MMC mode as available only when mmc.xml loads without throwing; a failure is
            // swallowed and leaves it false.
            mmcModePossible = false;
            SkinHelper2 mmcSkin;
            try
            {
                mmcSkin = new SkinHelper2(this.getSkinSubdirectory() + @"\mmc.xml");
                if (mmcSkin != null)
                {
                    Logger.Verbose("MMC button mode possible");
                    mmcModePossible = true;
                }
            }
            catch (Exception) { }

            PointF origin = skinHelper2.getPlacementPos("StandardButtonOrigin");
            XmlNode node = skinHelper2.getPlacementNode("StandardButtonOrigin");
            // The vertical spacing between buttons comes from the "offset" attribute, parsed with
            // the invariant culture so "." is always the decimal separator whatever the locale.
            float offset = float.Parse(node.Attributes.GetNamedItem("offset").InnerText, System.Globalization.NumberFormatInfo.InvariantInfo);

            buttonList = new ArrayList();
            SizeF imageSize = skinHelper2.getNamedImageRelativeSize("ButtonSelected");

            int i=0;
            foreach (string name in this.getButtonList())
            {
                // Each button is centred horizontally on origin.X and placed i offsets down; e.g.
                // origin (0.5, 0.2), offset 0.08 and width 0.3 put the third button (i=2) at x
                // 0.35, y 0.36.
                buttonList.Add(new UiButton(skinHelper2, name, new RectangleF(origin.X - imageSize.Width / 2, origin.Y + i * offset, imageSize.Width, imageSize.Height)));
                i++;
            }
            // getName is called here to fill the @screenName argument, and the base getName
            // throws, so a subclass used with a skin that defines "ScreenName" must override it.
            if (skinHelper2.checkCompositeImageDefined("ScreenName"))
            {
                Hashtable args = new Hashtable();
                args["@screenName"] = getName();
                screenNameElement = new GBPVRUiElement("ScreenName", skinHelper2.getPlacementRect("ScreenName"), skinHelper2.getNamedImage("ScreenName", args));
            }
            animationType = AnimationType.ZoomThrough;
            if (skinHelper2.getAnimationType("SwitchScreen") == "FadeThrough")
            {
                animationDuration = 0.2;
                animationType = AnimationType.FadeThrough;
            }
            hasInsetRect = false;
            if (skinHelper2.checkPlacementRectDefined("InsetRect"))
            {
                hasInsetRect = true;
                insetRect = skinHelper2.getPlacementRect("InsetRect");
            }
            imageSize = skinHelper2.getNamedImageRelativeSize("ListBackground");

            // Reinitialise can call initialise again, so the previous list is disposed before it
            // is replaced.
            if (uiList != null)
            {
                uiList.Dispose();
            }
            // Passing this registers the task as the list's UiList.CommandCallback.
            uiList = new UiList(skinHelper2, "item list", skinHelper2.getPlacementRect("ListBackground"), this, null);
            PopulateListWidget();
        }

        /// <summary>
        /// Elements are appended in order: screen name, list, buttons (unless in MMC mode), then
        /// popup. The animation is applied to the whole list, popup included.
        /// </summary>
        public virtual ArrayList GetRenderList()
        {
            renderList = new ArrayList();
            clickableRegions = new Hashtable();

            if (screenNameElement != null)
                renderList.Add(screenNameElement);
            
            renderList.AddRange(uiList.GetRenderList());

            if (!mmcMode)
            {
                foreach (UiButton o in buttonList)
                {
                    ArrayList subList = o.GetRenderList();
                    renderList.AddRange(subList);
                    
                    // The first element of each button's render list is used as its hit area;
                    // Hashtable.Add throws if two buttons share an identical rectangle, which
                    // would happen if the skin offset were 0.
                    clickableRegions.Add(((GBPVRUiElement)subList[0]).rect, o);
                }
            }

            if (activePopup != null)
            {
                // With a popup open, the underlying buttons get no hit regions; OnUiClick sends
                // clicks to the popup anyway.
                clickableRegions = new Hashtable();
                renderList.AddRange(((IUiTask)this.activePopup).GetRenderList());
            }

            if (this.animationType == AnimationType.ZoomThrough)
            {
                if (state == State.Activating || state==State.Deactivating)
                {
                    double elapsedTime = SkinHelper2.GetAnimationTime() - animationStartTime;
                    if (elapsedTime <= animationDuration)
                    {
                        // zoom is the truncated percentage of the transition done; e.g. elapsed
                        // 0.15 of 0.3 gives 50, so alpha is (int)(2.55*50)=127.
                        int zoom = (int)(elapsedTime / animationDuration * 100);
                        // While activating, scale falls from 1.22 to 1.0, so elements start
                        // smaller and grow into place; while deactivating, it falls from 1.0 to
                        // 0.78, so they grow past their size as they fade.
                        float scale = 1.0f + 0.0022f * (100 - zoom);
                        if (state == State.Deactivating) scale = 1.0f - 0.0022f * zoom;
                        foreach (GBPVRUiElement o in renderList)
                        {
                            // The rectangle is scaled about the point (50,50) into oneOffRect,
                            // leaving rect itself untouched; e.g. Left 10 at scale 1.11 gives
                            // (10-50)/1.11+50 ≈ 13.96.
                            o.oneOffRect = new RectangleF((o.rect.Left - 50) / scale + 50, (o.rect.Top - 50) / scale + 50, o.rect.Width / scale, o.rect.Height / scale);
                            if (state == State.Activating)
                                o.alpha = (int)(2.55 * zoom);
                            else
                                o.alpha = (int)(2.55 * (100 - zoom));
                        }
                    }
                    else
                    {
                        // Once the duration has passed, the state is finalised and alpha is
                        // snapped to fully opaque or fully transparent. needsRendering stops
                        // requesting frames only after this change.
                        if (state == State.Activating)
                        {
                            state = State.Active;
                            foreach (GBPVRUiElement o in renderList)
                            {
                                o.alpha = 255;
                            }
                        }
                        else if (state == State.Deactivating)
                        {
                            state = State.Inactive;
                            foreach (GBPVRUiElement o in renderList)
                            {
                                o.alpha = 0;
                            }
                        }
                    }
                }
            }
            else if (animationType == AnimationType.FadeThrough)
            {
                if (state == State.Activating || state == State.Deactivating)
                {
                    double elapsedTime = SkinHelper2.GetAnimationTime() - animationStartTime;
                    if (elapsedTime <= animationDuration)
                    {
                        int zoom = (int)(elapsedTime / animationDuration * 100);
                        foreach (GBPVRUiElement o in renderList)
                        {
                            if (state == State.Activating)
                                o.alpha = (int)(2.55 * zoom);
                            else
                                o.alpha = (int)(2.55 * (100 - zoom));
                        }
                    }
                    else
                    {
                        if (state == State.Activating)
                        {
                            state = State.Active;
                            foreach (GBPVRUiElement o in renderList)
                            {
                                o.alpha = 255;
                            }
                        }
                        else if (state == State.Deactivating)
                        {
                            state = State.Inactive;
                            foreach (GBPVRUiElement o in renderList)
                            {
                                o.alpha = 0;
                            }
                        }
                    }
                }
            }

            // The inset is updated on the first frame rather than in Activate, so it matches the
            // screen being drawn.
            if (firstRenderAfterActivate)
            {
                firstRenderAfterActivate = false;
                if (hasInsetRect)
                {
                    PluginHelperFactory.getPluginHelper().ShowInsetAtLocation(insetRect);
                }
                else
                {                    
                    PluginHelperFactory.getPluginHelper().HideInset();
                }
            }
            return renderList;
        }

        public virtual void Reinitialise()
        {
            if (initialised)
            {
                initialise();
            }
        }
       

       

       
        public virtual void Dispose()
        {
        }

        public virtual string getName()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Requests frames throughout a transition, while the popup needs them, or while any button
        /// reports MoreRenderingRequired; the list widget is not consulted.
        /// </summary>
        public virtual bool needsRendering()
        {
            if ((state == State.Activating) || (state == State.Deactivating))
                return true;
            if (activePopup != null)
                if (activePopup.needsRendering())
                    return true;

            bool moreRenderingRequired=false;
            foreach (UiButton o in buttonList)
            {
                if (o.MoreRenderingRequired())
                {
                    moreRenderingRequired = true;
                    break;
                }
            }
            return moreRenderingRequired;
        }

        public virtual Image render(out bool requiresMoreRendering)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        protected bool mmcModePossible=false;
        /// <summary>
        /// Switches to mmc.xml only if it loads; otherwise it logs a warning and stays in normal
        /// mode. The list's view mode is saved before disposal so SetNormalViewMode can restore it.
        /// </summary>
        protected void SetMMCViewMode()
        {
            if (!mmcMode)
            {
                SkinHelper2 mmcSkin = null;
                try
                {
                    mmcSkin = new SkinHelper2(this.getSkinSubdirectory() + @"\mmc.xml");
                }
                catch (Exception) { Logger.Warning("Unable to switch to the MMC version. No mmc.xml."); }

                if (mmcSkin != null)
                {
                    mmcMode = true;
                    oldViewMode = uiList.getViewMode();
                    if (uiList != null)
                    {
                        uiList.Dispose();
                    }

                    skinHelper2 = mmcSkin;
                    uiList = new UiList(skinHelper2, "item list", skinHelper2.getPlacementRect("ListBackground"), this, null);
                    uiList.setMMCMode(true);
                    PopulateListWidget();
                    uiList.Activate();
                    // The buttons are neither drawn nor clickable in MMC mode, so focus goes to
                    // the list.
                    currentGroupSelection = ControlGroupSelection.Content;
                }
            }
        }

        /// <summary>
        /// View mode restored when leaving MMC mode; it stays details until SetMMCViewMode has
        /// saved one.
        /// </summary>
        UiList.ViewMode oldViewMode = UiList.ViewMode.MODE_DETAILS;

        /// <summary>
        /// Reloads skin.xml and rebuilds only the list. The buttons made in initialise are reused
        /// and become visible again because mmcMode is cleared.
        /// </summary>
        protected void SetNormalViewMode()
        {
            if (mmcMode)
            {
                mmcMode = false;
                if (uiList != null)
                {
                    uiList.Dispose();
                }
                skinHelper2 = new SkinHelper2(this.getSkinSubdirectory() + @"\skin.xml");
                uiList = new UiList(skinHelper2, "item list", skinHelper2.getPlacementRect("ListBackground"), this, null);
                PopulateListWidget();
                uiList.setViewMode(oldViewMode);
            }
        }

        /// <summary>
        /// Returns true when the key was consumed. Escape returns false in both groups so the
        /// caller can handle it, and an open popup gets every key first.
        /// </summary>
        public virtual bool OnKeyDown(KeyEventArgs e)
        {
            if (activePopup != null)
            {
                return activePopup.OnKeyDown(e);
            }
            switch (currentGroupSelection)
            {
                case ControlGroupSelection.Content:
                    if (e.KeyData == Keys.Escape)
                    {
                        return false;
                    }
                    return uiList.OnKeyDown(e);
                case ControlGroupSelection.Controls:
                    bool res = true;
                    switch (e.KeyData)
                    {
                        case Keys.Up:
                            selectedIndex = selectedIndex - 1;
                            // Up and Down wrap; e.g. with three buttons, Up at index 0 selects
                            // index 2 and Down at index 2 selects index 0.
                            if (selectedIndex < 0) selectedIndex = buttonList.Count - 1;
                            if (activeButton != null)
                            {
                                activeButton.Deactivate();
                            }
                            activeButton = (UiButton)buttonList[selectedIndex];
                            activeButton.Activate();
                            break;
                        case Keys.Down:
                            selectedIndex = selectedIndex + 1;
                            if (selectedIndex >= buttonList.Count) selectedIndex = 0;
                            if (activeButton != null)
                            {
                                activeButton.Deactivate();
                            }
                            activeButton = (UiButton) buttonList[selectedIndex];
                            activeButton.Activate();
                            break;
                        case Keys.Enter:
                            handleCommand(activeButton.name);
                            break;
                        // Focus moves to the list only when it has items, so Right on an empty
                        // list does nothing.
                        case Keys.Right:
                            if (uiList.getItemList().Count > 0)
                            {
                                currentGroupSelection = ControlGroupSelection.Content;
                                uiList.Activate();
                                if (activeButton != null)
                                {
                                    activeButton.Deactivate();
                                    activeButton = null;
                                }
                            }
                            break;
                        case Keys.Escape:
                            res = false;
                            break;
                        default:
                            res = false;
                            break;
                    }
                    return res;
            }

            return true;
        }

        /// <summary>
        /// A click on a button focuses and runs it at once, while the keyboard needs Enter. Hit
        /// tests include the rectangle edges and use the regions from the last GetRenderList.
        /// </summary>
        public virtual bool OnUiClick(System.Drawing.PointF location)
        {
            if (activePopup != null)
            {
                return ((IUiTask)activePopup).OnUiClick(location);
            }

            if (clickableRegions != null)
            {
                foreach (RectangleF o in clickableRegions.Keys)
                {
                    if ((location.X >= o.X) && (location.X <= o.X + o.Width) && (location.Y >= o.Y) && (location.Y <= o.Y + o.Height))
                    {
                        this.currentGroupSelection = ControlGroupSelection.Controls;
                        this.uiList.Deactivate();

                        UiButton button = (UiButton)clickableRegions[o];
                        // Both branches end with the clicked button active; the else branch covers
                        // no active button or the same button clicked again.
                        if (activeButton != null && button != activeButton)
                        {
                            if (activeButton != null)
                            {
                                activeButton.Deactivate();
                            }
                            activeButton = button;
                            activeButton.Activate();
                        }
                        else
                        {
                            activeButton = button;
                            activeButton.Activate();
                        }
                        handleCommand(activeButton.name);
                        return true;
                    }
                }
            }

            // if we didn't click on an option then check if we clicked on
            // the media list
            if (uiList != null && uiList.OnUiClick(location))
            {
                this.currentGroupSelection = ControlGroupSelection.Content;
                this.uiList.Activate();
                if (this.activeButton != null)
                {
                    this.activeButton.Deactivate();
                    this.activeButton = null;
                }
                return true;
            }

            // if we didn't do anything with this click then return false to
            // indicate that
            return false;
        }

        /// <summary>
        /// Double clicks go to the popup if one is open, otherwise straight to the list; buttons
        /// ignore them.
        /// </summary>
        public virtual bool OnUiDoubleClick(System.Drawing.PointF location)
        {
            if (activePopup != null)
            {
                return ((IUiTask)activePopup).OnUiDoubleClick(location);
            }
            return uiList.OnUiDoubleClick(location);
        }

        public virtual void OnClick(System.Drawing.Point location)
        {
        }

        public virtual void OnDoubleClick(System.Drawing.Point location)
        {
        }

        public virtual string getDescription()
        {
            return "";
        }

        public virtual Image getTaskImage()
        {
            return taskImage;
        }

        /// <summary>
        /// Initialises on first call only, closes any popup and starts the activate animation, or
        /// goes straight to Active when animation is disabled. Focus goes to the list if it has
        /// items, otherwise to the first button.
        /// </summary>
        public virtual void Activate()
        {
            if (!initialised)
            {
                initialise();
                initialised = true;
            }
            this.setPopup(null);

            selectedIndex = 0;

            animationStartTime = SkinHelper2.GetAnimationTime();
            this.state = State.Activating;
            if (!SkinHelper2.animationEnabled())
            {
                this.state = State.Active;
            }

            uiList.AboutToBecomeVisible();
            if (uiList.getItemList().Count > 0)
            {
                uiList.Activate();
                currentGroupSelection = ControlGroupSelection.Content;
            }
            else
            {
                uiList.Deactivate();
                currentGroupSelection = ControlGroupSelection.Controls;
                activeButton = (UiButton)buttonList[selectedIndex];
                activeButton.Activate();
            }
            this.firstRenderAfterActivate = true;
        }

        /// <summary>
        /// Starts the deactivate animation, or goes straight to Inactive when animation is
        /// disabled. It drops the button highlight and hides the inset only when this screen showed
        /// one.
        /// </summary>
        public virtual void Deactivate()
        {
            animationStartTime = SkinHelper2.GetAnimationTime();
            this.state = State.Deactivating;
            if (!SkinHelper2.animationEnabled())
            {
                this.state = State.Inactive;
            }

            if (activeButton != null)
            {
                activeButton.Deactivate();
                activeButton = null;
            }
            if (hasInsetRect)
            {
                PluginHelperFactory.getPluginHelper().HideInset();
            }
        }

        /// <summary>
        /// The skin files are read from this folder as "skin.xml" and "mmc.xml".
        /// </summary>
        public virtual string getSkinSubdirectory()
        {
            return "Video Library";
        }

        /// <summary>
        /// Each 120 units of wheel delta act as one Up or Down key press through OnKeyDown, so
        /// focus and popups are respected; e.g. 240 gives two presses and 60 gives none, because of
        /// integer division.
        /// </summary>
        public void OnMouseWheel(MouseEventArgs e)
        {
            if (e.Delta > 0)
            {
                // scroll "up"
                int numClicks = e.Delta / 120;  // a "click" is 120 units of the delta
                for (int i = 0; i < numClicks; i++)
                {
                    OnKeyDown(new KeyEventArgs(Keys.Up));
                }
            }
            else if (e.Delta < 0)
            {
                int numClicks = Math.Abs(e.Delta) / 120;
                for (int i = 0; i < numClicks; i++)
                {
                    OnKeyDown(new KeyEventArgs(Keys.Down));
                }
            }
        }

        public virtual Form GetConfigFormInstance(System.Xml.XmlDocument document)
        {
            return null;
        }

        public virtual void ActivateItem(object o)
        {
        }

        /// <summary>
        /// Returns focus from the list to the button column and reactivates the button at the last
        /// selectedIndex.
        /// </summary>
        public void ExitLeft()
        {
            this.currentGroupSelection = ControlGroupSelection.Controls;
            this.uiList.Deactivate();
            activeButton = (UiButton)buttonList[selectedIndex];
            activeButton.Activate();
        }

        /// <summary>
        /// Character input is passed only to a popup that implements IExtendedKeyProcessing;
        /// otherwise it is reported as unhandled.
        /// </summary>
        public virtual bool OnKeyPress(KeyPressEventArgs e)
        {
            if (activePopup != null)
            {
                if (activePopup is IExtendedKeyProcessing)
                {
                    return ((IExtendedKeyProcessing)activePopup).OnKeyPress(e);
                }
            }            
            return false;
        }
    }
}
