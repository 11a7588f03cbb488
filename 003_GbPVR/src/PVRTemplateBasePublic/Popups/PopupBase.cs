/*
 * Base for a popup drawn over a screen: a skin-defined background plus whatever subclasses add,
 * with a zoom-and-fade entry and exit. Transitions run only when animation is enabled and no video
 * player is active; otherwise the popup opens at once and closing calls the callback immediately.
 * GetRenderList both draws the popup and finishes transitions, so a deferred close command or
 * hideComplete runs from inside it. A nested popup set through setPopup receives all input and is
 * drawn after this one's elements.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Xml;
using System.Xml.XPath;
using Microsoft.Win32;

using GBPVR.Public;
using GBPVRX2.Popups;
using GBPVRX2.UiSupport;

namespace GBPVRX2.Popups
{
    public abstract class PopupBase : IMenuTask, IUiTask
    {
		protected const double animationDuration = 0.3;
		
		protected bool initialised = false;
		/// <summary>
		/// Receives the close command, e.g. Close on Escape, once any exit animation has finished.
		/// </summary>
		protected IUiPopupCallback callback;
		protected GBPVRUiElement backgroundElement;
		protected SkinHelper2 skinHelper2;
		protected IMenuTask activePopup;
		
		protected bool deactivating = false;
		protected double animationStartTime = 0;
        /// <summary>
        /// Holds the command until the exit animation ends; the value Hide is reserved and routes
        /// to hideComplete instead of the callback.
        /// </summary>
        protected string finalCommand = "";
		protected bool activating = true;
		// descendant classes should override this
		protected abstract string getSkinFileName();

        public PopupBase(IUiPopupCallback callback)
        {
            this.callback = callback;
        }

        protected virtual Hashtable getBackgroundArgs()
        {
            Hashtable args = new Hashtable();
            return args;
        }

        /// <summary>
        /// Called lazily from the first GetRenderList; starts the entry animation only when it is
        /// allowed, otherwise the popup appears fully at once.
        /// </summary>
        public virtual void initialise()
		{
            skinHelper2 = new SkinHelper2(getSkinFileName());

            backgroundElement = new GBPVRUiElement(
                "popup background",
				skinHelper2.getPlacementRect("PopupBackground"),
				skinHelper2.getNamedImage("PopupBackground", getBackgroundArgs()));

			
			activating = false;
			if (SkinHelper2.animationEnabled() && PluginHelperFactory.getPluginHelper().GetActiveVideoPlayer() == null)
			{
				activating = true;
				animationStartTime = SkinHelper2.GetAnimationTime();
			}

            initialised = true;
        }
		
		/// <summary>
		/// With animation allowed, the command is stored and GetRenderList delivers it about 0.3 s
		/// later; otherwise the callback runs before this method returns.
		/// </summary>
		protected void closeWithCommand(string command)
		{
			if (SkinHelper2.animationEnabled() && PluginHelperFactory.getPluginHelper().GetActiveVideoPlayer() == null)
            {
				finalCommand = command;
                deactivating = true;
                animationStartTime = SkinHelper2.GetAnimationTime();
            }
            else
			{
				callback.handlePopupCallback(this, command);
			}
		}
		
		protected virtual void hideComplete()
		{}

		/// <summary>
		/// Works like closeWithCommand but ends in hideComplete rather than the callback; without
		/// animation hideComplete runs immediately.
		/// </summary>
		protected void hide()
		{
			finalCommand = "Hide";
			deactivating = false;
			if (SkinHelper2.animationEnabled() && PluginHelperFactory.getPluginHelper().GetActiveVideoPlayer() == null)
            {
                deactivating = true;
                animationStartTime = SkinHelper2.GetAnimationTime();
            }
            
            if (!deactivating)
			{
				hideComplete();
			}
        }

		/// <summary>
		/// Restarts the entry animation, e.g. for a popup shown again after hide.
		/// </summary>
		protected void show()
		{
			activating = false;
			if (SkinHelper2.animationEnabled() && PluginHelperFactory.getPluginHelper().GetActiveVideoPlayer() == null)
            {
                activating = true;
                animationStartTime = SkinHelper2.GetAnimationTime();
            }
		}

		protected virtual void setPopup(IMenuTask popup)
		{
			if (activePopup != popup && activePopup is IUiPopup)
			{
				((IUiPopup)activePopup).Dispose();
			}
            activePopup = popup;
		}

		public virtual string getName()
		{
			return "popup";
		}

		/// <summary>
		/// A child popup decides alone; otherwise frames are needed only while a transition runs.
		/// </summary>
		public virtual bool needsRendering()
		{
			if (activePopup != null)
			{
				return activePopup.needsRendering();
			}
			else if (activating || deactivating)
			{
				return true;
			}
			
			return false;
		}
		
		public Image render(out bool requiresMoreRendering)
		{
			throw new Exception("The method or operation is not implemented.");
		}


		public void OnClick(Point location)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public void OnDoubleClick(Point location)
		{
			throw new Exception("The method or operation is not implemented.");
		}
		
		
		public virtual bool OnKeyDown(KeyEventArgs e)
		{
			if (activePopup != null)
			{
				return activePopup.OnKeyDown(e);
			}
			else
			{
				// Escape closes with Close, animated when allowed; every other key is left
				// unhandled.
				if (e.KeyData == Keys.Escape)
				{
					if (SkinHelper2.animationEnabled() && PluginHelperFactory.getPluginHelper().GetActiveVideoPlayer() == null)
					{
						finalCommand = "Close";
						animationStartTime = SkinHelper2.GetAnimationTime();
						deactivating = true;
					}
					else
					{
						callback.handlePopupCallback(this, "Close");
					}
					return true;
				}
			}
			return false;
		}

		public string getDescription()
		{
			return "generic popup base class";
		}
		

		public Image getTaskImage()
		{
            return null;
		}

		public virtual void Activate()
		{
		}

		public virtual void Deactivate()
		{
		}
		
		public string getSkinSubdirectory()
		{
			return "";  // no skin for popups
		}


		/// <summary>
		/// Wheel steps become Up and Down presses at 120 units each; the base OnKeyDown ignores
		/// those keys, so only subclasses that handle arrows react.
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

		public Form GetConfigFormInstance(XmlDocument document)
		{
			return null;
		}


      
        protected virtual ArrayList getPostBackgroundRenderList()
        {
            ArrayList renderList = new ArrayList();
            return renderList;
        }

		public virtual ArrayList GetRenderList()
		{
            if (!initialised)
            {
                initialise();
            }

            ArrayList renderList = new ArrayList();
			renderList.Add(backgroundElement);
			renderList.AddRange(getPostBackgroundRenderList());
			
			if (activePopup != null)
			{
				renderList.AddRange(((IUiTask)activePopup).GetRenderList());
			}
			
			if (activating || deactivating)
			{
				double aniPos = SkinHelper2.GetAnimationTime() - animationStartTime;
				// aniPc counts 0 to 100 on entry and 100 to 0 on exit; e.g. 0.15 s in gives 50
				// either way.
				if (aniPos < animationDuration)
				{
					float aniPc = (int)((aniPos / animationDuration) * 100);
					if (deactivating)
					{
						aniPc = 100- (int)((aniPos / animationDuration) * 100);
					}

					Logger.Verbose("AnimationStage: " + aniPc);

					foreach ( GBPVRUiElement element in renderList)
					{
						// z runs from 1.22 at 0% to 1 at 100%, so rectangles shrink about (50,50)
						// at the start of entry and the end of exit; at 50%, z is 1.11 and alpha
						// is 127.
						float z = 1 + 0.0022f * (100 - aniPc);

						if (z < 1)
						{
							z = 1;
						}
						Logger.Verbose("z: " + z);
						element.oneOffRect = new RectangleF((element.rect.Left -50) / z + 50, (element.rect.Top-50) / z + 50, element.rect.Width/z, element.rect.Height/z);
						element.alpha = (int)(2.55 * aniPc);
					}
				}
				else if (deactivating)
				{
					// Exit finished: textures are made transparent, the held command is delivered,
					// and only then is the flag cleared.
					foreach ( GBPVRUiElement element in renderList)
					{
						element.textureAlpha = 0;
					}
                    if (finalCommand == "Hide")
                    {
						hideComplete();
                    }
                    else
                    {
						callback.handlePopupCallback(this, finalCommand);
                    }
					deactivating = false;
				}
				else
				{
					// Entry finished: alpha returns to full and no further animation frames are
					// requested.
					foreach ( GBPVRUiElement element in renderList)
					{
						element.alpha = 255;
					}
					activating = false;
				}
			}
			return renderList;
        }

		public virtual bool OnUiClick(PointF location)
		{
			if (activePopup != null)
			{
				return ((IUiTask)activePopup).OnUiClick(location);
			}
			else
			{
				return false;
			}
		}

		public virtual bool OnUiDoubleClick(PointF location)
		{
			if (activePopup != null)
			{
				return ((IUiTask)activePopup).OnUiDoubleClick(location);
			}
			else
			{
				return false;
			}
		}
		

		public virtual void Reinitialise()
		{}
		
		public virtual void Dispose()
		{}
    }
}
