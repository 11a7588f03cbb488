/*
 * Base for a full-screen menu screen with a vertical column of skin-placed buttons, an optional
 * screen-name banner and inset rectangle, and a zoom or fade transition on entry and exit.
 * Activate runs initialise once, selects the first button and starts the animation clock.
 * GetRenderList is called each frame: it rebuilds the element list and hit regions, and moves
 * state from Activating to Active or from Deactivating to Inactive when the clock runs out. Keys,
 * wheel and clicks move or fire the selected button through handleCommand, unless a popup is set,
 * in which case input and drawing go to the popup.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

using GBPVR.Public;
using GBPVRX2.UiSupport;
using GBPVRX2.Popups;

namespace GBPVRX2
{
	public class BaseButtonUiTask : IUiTask, IMenuTask, IExtendedKeyProcessing
	{

		private IPluginHelper pluginHelper;
		private Image taskImage;

		private GBPVRUiElement screenNameElement;

		// animation progress vars
		protected double animationDuration = 0.3; // 0.3 seconds
		/// <summary>
		/// Set by Activate and Deactivate; GetRenderList measures elapsed seconds from this value.
		/// </summary>
		protected double animationStartTime;
		protected bool initialised;
		
		protected enum AnimationType
		{
			ZoomThrough,
			FadeThrough,
		}
		/// <summary>
		/// Chosen in initialise from the skin's SwitchScreen animation type; any value other than
		/// FadeThrough leaves ZoomThrough.
		/// </summary>
		protected AnimationType animationType;
		
		
		public enum State
		{
			Activating,
			Active,
			Deactivating,
			Inactive
		}
		/// <summary>
		/// Activating and Deactivating last while the clock runs; GetRenderList moves them on to
		/// Active or Inactive, and needsRendering keeps asking for frames in those two states.
		/// </summary>
		public State state = State.Inactive;

        protected BaseButtonUiTask()
        {
			pluginHelper = PluginHelperFactory.getPluginHelper();
        }


        /// <summary>
        /// Subclasses override this to supply button labels; the same strings reach handleCommand,
        /// so its switch must match them. The list must not be empty, since Activate selects index
        /// 0.
        /// </summary>
        protected virtual string[] getButtonList()
        {
            string[] buttons = { "Main Menu" };
            return buttons;
        }


		protected virtual void handleCommand(string command)
		{
			switch (command)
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
		/// Index into buttonList of the highlighted button; reset to 0 on each Activate and wrapped
		/// by the arrow keys.
		/// </summary>
		int selectedIndex;

		UiButton activeButton;


		/// <summary>
		/// Maps each button's hit rectangle to its UiButton; rebuilt on every GetRenderList and
		/// emptied while a popup is shown.
		/// </summary>
		protected Hashtable clickableRegions;
		
		protected ArrayList buttonList;
		
		protected ArrayList renderList;
		protected SkinHelper2 skinHelper2;
		protected bool hasInsetRect = false;
		protected RectangleF insetRect;
		/// <summary>
		/// Set by Activate so that the next GetRenderList shows or hides the inset exactly once.
		/// </summary>
		bool firstRenderAfterActivate = false;

		protected IMenuTask activePopup;

		/// <summary>
		/// The previous popup is disposed only when it is a different object and implements
		/// IUiPopup; passing null clears the popup and returns input and hit-testing to the
		/// buttons.
		/// </summary>
		protected virtual void setPopup(IMenuTask popup)
		{
			if (activePopup != popup && activePopup is IUiPopup)
			{
				((IUiPopup)activePopup).Dispose();
			}
            activePopup = popup;
		}

		protected virtual void initialise()
		{
			taskImage = null;
			
			string mydir = System.IO.Directory.GetCurrentDirectory();
			if (!mydir.EndsWith("\\"))
			{
				mydir += "\\";
			}

			
			// The skin path is relative to the working directory, e.g. Video Library\skin.xml for
			// the default subdirectory.
			skinHelper2 = new SkinHelper2(getSkinSubdirectory() + "\\skin.xml");

            PointF buttonOrigin = skinHelper2.getPlacementPos("StandardButtonOrigin");
			XmlNode buttonNode = skinHelper2.getPlacementNode("StandardButtonOrigin");
			// The StandardButtonOrigin node must carry an offset attribute; invariant culture
			// means 12.5 parses the same under any locale.
			float spacing = float.Parse( buttonNode.Attributes.GetNamedItem("offset").InnerText, System.Globalization.NumberFormatInfo.InvariantInfo);
			
			
			

			buttonList = new ArrayList();
			SizeF buttonSize = skinHelper2.getNamedImageRelativeSize("ButtonSelected");
            int i = 0;
			foreach (string name in getButtonList())
			{
                // Buttons are centred on the origin X and stacked downward by spacing; e.g. origin
                // (50,20), width 30 and spacing 8 put the second button at (35,28).
                buttonList.Add(
                    new UiButton(
                        skinHelper2,
                        name,
                        new RectangleF(
                            buttonOrigin.X - buttonSize.Width / 2,
                            buttonOrigin.Y + (i * spacing),
                            buttonSize.Width,
                            buttonSize.Height))
                    );
                i++;
			}

			hasInsetRect = false;
			// Reset first so that a skin without InsetRect makes GetRenderList hide the inset.
			if (skinHelper2.checkPlacementRectDefined("InsetRect"))
			{

				this.hasInsetRect = true;
				this.insetRect = skinHelper2.getPlacementRect("InsetRect");
			}
			
			if (skinHelper2.checkCompositeImageDefined("ScreenName"))
			{
				Hashtable NameSubtitutionTable = new Hashtable();
                // getName is called here when the skin defines ScreenName, so a subclass using
                // that image must override it; the base version throws.
                NameSubtitutionTable["@screenName"] = getName();
                
				screenNameElement = new GBPVRUiElement(
						"ScreenName",
						skinHelper2.getPlacementRect("ScreenName"),
						skinHelper2.getNamedImage("ScreenName", NameSubtitutionTable));
			}

            animationType = AnimationType.ZoomThrough;
            // Fade uses a shorter 0.2 s duration than the 0.3 s zoom.
            if (skinHelper2.getAnimationType("SwitchScreen") == "FadeThrough")
            {
                this.animationDuration = 0.2;
                this.animationType = AnimationType.FadeThrough;
            }


        }

        protected virtual ArrayList getPostBackgroundRenderList()
        {
            ArrayList renderList = new ArrayList();
            return renderList;
        }

		public virtual ArrayList GetRenderList()
		{
			// The element list and hit regions are rebuilt from scratch on every call.
			renderList = new ArrayList();
            
			clickableRegions = new Hashtable();
			
			
			if (screenNameElement != null)
			{
				this.renderList.Add(screenNameElement);
			}

			foreach (UiButton button in buttonList)
			{
				ArrayList renderList2 = button.GetRenderList();
				renderList.AddRange(renderList2);
				// The first element of each button's render list serves as its hit rectangle;
				// Hashtable.Add throws if two buttons produce equal rectangles.
				clickableRegions.Add(((GBPVRUiElement)renderList2[0]).rect, button);
			}
			
			
			renderList.AddRange(getPostBackgroundRenderList());
			
			if (activePopup != null)
			{
				// While a popup is open the buttons lose their hit regions, so clicks reach only
				// the popup.
				clickableRegions = new Hashtable();
				renderList.AddRange(((IUiTask)activePopup).GetRenderList());
			}

            if (animationType == AnimationType.ZoomThrough)
			{
				if (state == State.Activating || state == State.Deactivating)
				{
					double aniPos = SkinHelper2.GetAnimationTime() - animationStartTime;
					if (aniPos <= animationDuration)
					{
						// aniPc is the whole-number percent of the transition elapsed; e.g. 0.15 s
						// of 0.3 s gives 50.
						float aniPc = (int)((aniPos / animationDuration) * 100);
						// Activating runs z from 1.22 down to 1 and deactivating runs it from 1
						// down to 0.78. Each rect is divided by z about the point (50,50), so
						// entry grows from about 82% to full size and exit grows to about 128%;
						// e.g. left 10 at z 1.22 becomes (10-50)/1.22+50, about 17.2.
						float z = 1 + 0.0022f * (100 - aniPc);
						if (state == State.Deactivating)
						{
							z = 1 - 0.0022f * (aniPc);
						}

						// Every item in the list, popup elements included, must be a
						// GBPVRUiElement or the cast throws.
						foreach ( GBPVRUiElement element in renderList)
						{
							element.oneOffRect = new RectangleF((element.rect.Left -50) / z + 50, (element.rect.Top-50) / z + 50, element.rect.Width/z, element.rect.Height/z);
							if (state == State.Activating)
							{
								// Alpha follows the percent on a 0 to 255 scale; 50% gives 127.
								element.alpha = (int)(2.55 * aniPc);
							}
							else
							{
								element.alpha = (int)(2.55 * (100 - aniPc));
							}
						}
					}
					else
					{
						// The state only advances here, so a transition completes only when a
						// frame is requested after the duration has passed.
						if (state == State.Activating)
						{
							state = State.Active;
							foreach ( GBPVRUiElement element in renderList)
							{
								element.alpha = 255;
							}

						}
						else if (state == State.Deactivating)
						{
							state = State.Inactive;
						}
					}
				}
			}
            else if (animationType == AnimationType.FadeThrough)
            {
                if (state == State.Activating || state == State.Deactivating)
                {
                    double aniPos = SkinHelper2.GetAnimationTime() - animationStartTime;
                    if (aniPos <= animationDuration)
                    {
                        // Fade changes only alpha and leaves rectangles untouched.
                        float aniPc = (int)((aniPos / animationDuration) * 100);
                        foreach (GBPVRUiElement element in renderList)
                        {
                            if (state == State.Activating)
                            {
                                element.alpha = (int)(2.55 * aniPc);
                            }
                            else
                            {
                                element.alpha = (int)(2.55 * (100 - aniPc));
                            }
                        }
                    }
                    else
                    {
                        if (state == State.Activating)
                        {
                            state = State.Active;
                            foreach (GBPVRUiElement element in renderList)
                            {
                                element.alpha = 255;
                            }

                        }
                        else if (state == State.Deactivating)
                        {
                            // The fade ends with every element at alpha 0.
                            state = State.Inactive;
							foreach (GBPVRUiElement element in renderList)
							{
								element.alpha = 0;
							}
                        }
                    }
                }
               
            }
            // Runs on the first frame after Activate, so the inset is placed once per activation
            // rather than on every frame.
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

		public void Reinitialise()
		{
		}

		public void Dispose()
		{
		}

		public virtual string getName()
		{
			throw new Exception("The method or operation is not implemented.");
		}

		/// <summary>
		/// Frames keep coming while a transition runs, while a popup wants them, or while any
		/// button reports it needs more rendering.
		/// </summary>
		public virtual bool needsRendering()
		{
            if (state == State.Activating || state == State.Deactivating)
            {
                return true;
            }

			if (activePopup !=null && activePopup.needsRendering())
			{return true;}
			
			bool result = false;
			foreach (UiButton button in buttonList)
			{
				if (button.MoreRenderingRequired())
				{
					result = true;
					break;
				}
			}
            return result;
		}

		public virtual Image render(out bool requiresMoreRendering)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		/// <summary>
		/// With a popup set, every key goes to it and its result is returned unchanged.
		/// </summary>
		public virtual bool OnKeyDown(KeyEventArgs e)
		{
			if (activePopup != null)
			{
				return activePopup.OnKeyDown(e);
			}
			bool processed = true;
			switch (e.KeyData)
			{
				// Up and Down wrap; e.g. Up from index 0 with three buttons selects index 2. The
				// old button is deactivated before the new one is activated.
				case Keys.Up:
					selectedIndex--;
					if (selectedIndex <0)
					{
						selectedIndex = buttonList.Count-1;
					}
					if (activeButton != null)
					{
						activeButton.Deactivate();
					}
					activeButton = (UiButton)buttonList[selectedIndex];
					activeButton.Activate();
					break;
				case Keys.Down:
					selectedIndex++;
					if (selectedIndex >= buttonList.Count)
					{
						selectedIndex = 0;
					}
					if (activeButton != null)
					{
						activeButton.Deactivate();
					}
					activeButton = (UiButton)buttonList[selectedIndex];
					activeButton.Activate();
					break;
				// Fires the highlighted button's label; activeButton is null after Deactivate, so
				// this relies on Activate having run.
				case Keys.Return:
					handleCommand(activeButton.name);
					break;
				// Escape and unlisted keys return false so the caller can handle them.
				case Keys.Escape:
					processed = false;
					break;
				case Keys.Right:
				default:
					processed = false;
					break;
                
			}
			return processed;
		}

		public virtual bool OnUiClick(PointF location)
		{
			if (activePopup != null)
			{
				return ((IUiTask)activePopup).OnUiClick(location);
			}
			
			// Edges count as inside on all four sides. A hit makes the clicked button active and
			// fires its command at once, so a single click both selects and triggers it.
			foreach (RectangleF rect in clickableRegions.Keys)
			{
				if (location.X >= rect.X && location.X <= rect.X + rect.Width &&
						location.Y >= rect.Y && location.Y <= rect.Y + rect.Height)
				{
					UiButton button = (UiButton)clickableRegions[rect];
					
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
			
			
			if (activePopup != null)
			{
				return ((IUiTask)activePopup).OnUiDoubleClick(location);
			}
			return false;
		}


		public virtual bool OnUiDoubleClick(PointF location)
		{
			if (activePopup != null)
			{
				return ((IUiTask)activePopup).OnUiDoubleClick(location);
			}
			return false;
		}

		public virtual void OnClick(Point location)
		{
		}

		public virtual void OnDoubleClick(Point location)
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
        /// initialise runs only on the first activation; later activations reuse the buttons and
        /// skin, reset the selection to the first button and restart the transition.
        /// </summary>
        public virtual void Activate()
        {
			if (!initialised)
			{
				initialise();
				initialised = true;
			}
			
			setPopup(null);

			selectedIndex = 0;
            
			
			animationStartTime = SkinHelper2.GetAnimationTime();
            state = State.Activating;
            // With animation turned off the screen is Active immediately and GetRenderList skips
            // the transition.
            if (!SkinHelper2.animationEnabled())
            {
                state = State.Active;
            }
			
            activeButton = (UiButton)buttonList[selectedIndex];
			activeButton.Activate();
        
            firstRenderAfterActivate = true;
		}

		public virtual void Deactivate()
		{
			
			// Restarts the clock for the exit transition; state reaches Inactive in a later
			// GetRenderList, or at once when animation is off.
			animationStartTime = SkinHelper2.GetAnimationTime();
            state = State.Deactivating;
            if (!SkinHelper2.animationEnabled())
            {
                state = State.Inactive;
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

		public virtual string getSkinSubdirectory()
		{
			return "Video Library";
		}


		/// <summary>
		/// Each 120 units of wheel delta become one Up or Down press through OnKeyDown; e.g. 240
		/// gives two presses and 60 gives none.
		/// </summary>
		public void OnMouseWheel(MouseEventArgs e)
		{
			if (e.Delta>0)
			{
				int instances = e.Delta/120;
				for (int i = 0; i < instances; i++)
				{
					OnKeyDown(new KeyEventArgs(Keys.Up));
				}
			}
			else if (e.Delta<0)
			{
				int instances = Math.Abs(e.Delta)/120;
				for (int i = 0; i < instances; i++)
				{
					OnKeyDown(new KeyEventArgs(Keys.Down));
				}
			}
		}

        public virtual Form GetConfigFormInstance(XmlDocument document)
        {
            return null;
        }

        public virtual bool OnKeyPress(KeyPressEventArgs e)
        {
            return false;
        }
    }
}
