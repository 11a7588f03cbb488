/*
 * Shows a skinned message popup with no buttons, one button or two buttons, whose layout and
 * images come from the skin file. The constructors build the buttons and choose the first one.
 * GetRenderList builds the background the first time it is called and runs a zoom-and-fade
 * animation driven by the activating and deactivating flags and animationStartTime. OnKeyDown and
 * OnUiClick move the selection and then either report the chosen command to popupCallback at once
 * or start the closing animation. In that second case the command waits in finalCommand until
 * GetRenderList sees the animation end, so the host must keep calling GetRenderList while
 * needsRendering is true.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

using System.Xml;

using GBPVRX2.UiSupport;

using GBPVR.Public;

namespace GBPVRX2.Popups
{
	public class PopupMessageBox : IMenuTask, IUiTask
	{
		protected IUiPopupCallback popupCallback;
		protected SkinHelper2 skinHelper2;
		protected GBPVRUiElement backgroundElement;
		
		protected UiButton selectedButton;
		
		protected UiButton button1;
		protected UiButton button2;
		
		/// <summary>
		/// Length of the open and close animations, in the units of SkinHelper2.GetAnimationTime.
		/// </summary>
		private const double animationDuration = 0.3D;
		private bool activating = true;
		private bool deactivating = false;
		private double animationStartTime = 0.0D;
		private string message = "";
		
		/// <summary>
		/// Command reported when the closing animation ends. Enter replaces it with the selected
		/// button's name, while an animated Escape leaves it as "Close".
		/// </summary>
		private string finalCommand = "Close";

		/// <summary>
		/// With no buttons, selectedButton stays null and OnKeyDown ignores every key, so only the
		/// caller can remove this popup.
		/// </summary>
		public PopupMessageBox(IUiPopupCallback popupCallback, string message)
		{
			skinHelper2 = new SkinHelper2(@"popups\MessageBoxPopup.xml");
			this.popupCallback = popupCallback;
			this.message = message;
			activating = false;
			
			if (GBPVRX2.SkinHelper2.animationEnabled()){
				activating = true;
				animationStartTime = GBPVRX2.SkinHelper2.GetAnimationTime();
			}
		}

		public PopupMessageBox(IUiPopupCallback popupCallback, string message, string button1Command)
		{
			skinHelper2 = new SkinHelper2(@"popups\MessageBoxPopup.xml");
			this.popupCallback = popupCallback;
			this.message = message;
			
			// Centres the button on the named placement point. For example, p = (50, 60) and size
			// (20, 10) give the rectangle (40, 55, 20, 10).
			PointF p = skinHelper2.getPlacementPos("Button1Only");
			SizeF s = skinHelper2.getNamedImageRelativeSize("PopupCenterButtonNormal");
			button1 = new UiButton(skinHelper2, button1Command, new RectangleF(p.X - s.Width/2, p.Y - s.Height/2, s.Width, s.Height), "PopupCenterButtonNormal", "PopupCenterButtonSelected");
			// While a video player is active, button animation is turned off, which matches
			// GetRenderList skipping the popup animation in that case.
			if (GBPVR.Public.PluginHelperFactory.getPluginHelper().GetActiveVideoPlayer() != null){
				button1.DisableAnimation();
			}
			
			this.selectedButton = button1;
			this.selectedButton.Activate();
			
			activating = false;
			
			if (GBPVRX2.SkinHelper2.animationEnabled()){
				activating = true;
				animationStartTime = GBPVRX2.SkinHelper2.GetAnimationTime();
			}
		}

		public PopupMessageBox(IUiPopupCallback popupCallback, string message, string button1Command, string button2Command)
		{
			skinHelper2 = new SkinHelper2(@"popups\MessageBoxPopup.xml");
			this.popupCallback = popupCallback;
			this.message = message;
			
			PointF p = skinHelper2.getPlacementPos("Button1");
			SizeF s = skinHelper2.getNamedImageRelativeSize("PopupCenterButtonNormal");
			button1 = new UiButton(skinHelper2, button1Command, new RectangleF(p.X - s.Width/2, p.Y - s.Height/2, s.Width, s.Height), "PopupCenterButtonNormal", "PopupCenterButtonSelected");
			if (GBPVR.Public.PluginHelperFactory.getPluginHelper().GetActiveVideoPlayer() != null){
				button1.DisableAnimation();
			}
			
			p = skinHelper2.getPlacementPos("Button2");
			s = skinHelper2.getNamedImageRelativeSize("PopupCenterButtonNormal");
			button2 = new UiButton(skinHelper2, button2Command, new RectangleF(p.X - s.Width/2, p.Y - s.Height/2, s.Width, s.Height), "PopupCenterButtonNormal", "PopupCenterButtonSelected");
			if (GBPVR.Public.PluginHelperFactory.getPluginHelper().GetActiveVideoPlayer() != null){
				button2.DisableAnimation();
			}
			
			this.selectedButton = button1;
			this.selectedButton.Activate();
			
			activating = false;
			
			if (GBPVRX2.SkinHelper2.animationEnabled()){
				activating = true;
				animationStartTime = GBPVRX2.SkinHelper2.GetAnimationTime();
			}
		}

		#region IMenuTask Members

		public string getName()
		{
			return "popup";
		}

		/// <summary>
		/// Relies on GetRenderList having already created backgroundElement. The forceRefresh flag
		/// set by setMessage keeps this returning true.
		/// </summary>
		public bool needsRendering()
		{
			if (activating || deactivating){
				return true;
			}
			if ((button1 != null && button1.MoreRenderingRequired()) || (button2 != null && button2.MoreRenderingRequired())){
				return true;
			}
			if (backgroundElement.forceRefresh){
				return true;
			}
			return false;
		}

		public Image render(out bool requiresMoreRendering)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public void setMessage(string newMessage)
		{
			if (message != newMessage){
				Hashtable ht = new Hashtable();
				ht["@message"] = newMessage;
				backgroundElement.image = skinHelper2.getNamedImage("PopupBackground", ht);
				backgroundElement.forceRefresh = true;
				message = newMessage;
			}
		}

		/// <summary>
		/// Returns true for every key, so the popup consumes all input while it is shown. Left and
		/// Right only move the selection when a second button exists.
		/// </summary>
		public bool OnKeyDown(KeyEventArgs e)
		{
			if (button1 == null && button2 == null){
				return true;
			}
			if (e.KeyData == Keys.Escape){
				// Escape animates closing only when animation is enabled and no video is playing.
				// Otherwise "Close" is reported immediately.
				if (GBPVRX2.SkinHelper2.animationEnabled() && PluginHelperFactory.getPluginHelper().GetActiveVideoPlayer() == null){
					animationStartTime = GBPVRX2.SkinHelper2.GetAnimationTime();
					deactivating = true;
				}
				else{
					popupCallback.handlePopupCallback(this, "Close");
				}
			}
			else if (e.KeyData == Keys.Up){
			}
			else if (e.KeyData == Keys.Right){
				if (button2 != null && selectedButton == button1){
					selectedButton.Deactivate();
					selectedButton = button2;
					selectedButton.Activate();
				}
			}
			else if (e.KeyData == Keys.Left){
				if (button2 != null && selectedButton == button2){
					selectedButton.Deactivate();
					selectedButton = button1;
					selectedButton.Activate();
				}
			}
			else if (e.KeyData == Keys.Enter){
				// Stores the selected button's name so that GetRenderList can deliver it once the
				// closing animation finishes.
				if (GBPVRX2.SkinHelper2.animationEnabled() && PluginHelperFactory.getPluginHelper().GetActiveVideoPlayer() == null){
					finalCommand = selectedButton.name;
					deactivating = true;
					animationStartTime = GBPVRX2.SkinHelper2.GetAnimationTime();
				}
				else{
					popupCallback.handlePopupCallback(this, selectedButton.name);
				}
			}
			return true;
		}

		public void OnClick(Point location)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public void OnDoubleClick(Point location)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public string getDescription()
		{
			return message;
		}

		public System.Drawing.Image getTaskImage()
		{
			return null;
		}

		public void Activate()
		{
		}

		public void Deactivate()
		{
		}

		public string getSkinSubdirectory()
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public void OnMouseWheel(MouseEventArgs e)
		{
		}

		public System.Windows.Forms.Form GetConfigFormInstance(XmlDocument document)
		{
			return null;
		}

		#endregion

		#region IUiTask Members

		public ArrayList GetRenderList()
		{
			// The background is added first, so it comes before the button elements in the
			// returned list.
			ArrayList renderList = new ArrayList();

			if (backgroundElement == null){
				Hashtable ht = new Hashtable();
				ht["@message"] = message;
				backgroundElement = new GBPVRUiElement("popup background", skinHelper2.getPlacementRect("PopupBackground"), skinHelper2.getNamedImage("PopupBackground", ht));
			}
			renderList.Add(backgroundElement);
			
			ArrayList subList = null;
			if (button1 != null){
				subList = button1.GetRenderList();
				renderList.AddRange(subList);
			}
			if (button2 != null){
				subList = button2.GetRenderList();
				renderList.AddRange(subList);
			}
			
			if (PluginHelperFactory.getPluginHelper().GetActiveVideoPlayer() == null){
				if (activating || deactivating){
					double currentAnimationTime = GBPVRX2.SkinHelper2.GetAnimationTime() - animationStartTime;
					if (currentAnimationTime < animationDuration){
						// Maps elapsed time to a stage from 0 to 100. For example, 0.075 elapsed
						// gives stage 25 when opening and 75 when closing, and 0.15 gives 50
						// either way.
						float animationStage = (int)((currentAnimationTime / animationDuration) * 100);
						if (deactivating){
							animationStage = 100 - (int)((currentAnimationTime / animationDuration) * 100);
						}
						Logger.Verbose("AnimationStage: " + animationStage);
						foreach (GBPVRUiElement e in renderList){
							// The zoom divisor falls from 1.22 at stage 0 to 1.0 at stage 100. At
							// stage 50 it is 1.11.
							float z = 1.0F + 0.0022F*(100.0F - animationStage); /* 1.22 to 1.0 */
							if (z < 1.0){
								z = 1.0F;
							}
							Logger.Verbose("z: " + z);
							// Shrinks each element towards the point (50, 50) by 1/z. For example,
							// a left edge of 10 at z = 1.22 moves to (10 - 50) / 1.22 + 50 ≈ 17.2,
							// and the width shrinks to about 82%. Alpha follows the stage, so
							// stage 50 gives 127.
							e.oneOffRect = new RectangleF(((e.rect.Left - 50)/z) + 50, ((e.rect.Top - 50)/z) + 50, e.rect.Width/z, e.rect.Height/z);
							e.alpha = (int)(2.55 * animationStage);
						}
					}
					else{
						// Once the duration has passed, a closing popup hands finalCommand to the
						// callback, while an opening popup is set fully opaque and leaves the
						// activating state.
						if (deactivating){
							popupCallback.handlePopupCallback(this, finalCommand);
						}
						else{
							foreach (GBPVRUiElement e in renderList){
								e.alpha = 255;
							}
							activating = false;
						}
					}
				}
			}
			
			return renderList;
		}

		/// <summary>
		/// Hit-tests each button against the rectangle of the first element in its render list,
		/// with edges counted as inside. Button1 is checked first, so it wins where the two
		/// overlap.
		/// </summary>
		public bool OnUiClick(PointF location)
		{
			RectangleF r = new RectangleF();
			if (button1 != null){
				r = ((GBPVRUiElement)button1.GetRenderList()[0]).rect;
				if (location.X >= r.X && location.X <= r.X + r.Width && location.Y >= r.Y && location.Y <= r.Y + r.Height){
					if (selectedButton != button1){
						selectedButton.Deactivate();
					}
					selectedButton = button1;
					selectedButton.Activate();
					// Routes the click through the Enter path, so a click animates or reports the
					// command exactly as the key does.
					OnKeyDown(new KeyEventArgs(Keys.Enter));
					return true;
				}
			}
			if (button2 != null){
				r = ((GBPVRUiElement)button2.GetRenderList()[0]).rect;
				if (location.X >= r.X && location.X <= r.X + r.Width && location.Y >= r.Y && location.Y <= r.Y + r.Height){
					if (selectedButton != button2){
						selectedButton.Deactivate();
					}
					selectedButton = button2;
					selectedButton.Activate();
					OnKeyDown(new KeyEventArgs(Keys.Enter));
					return true;
				}
			}
			
			// A click outside both buttons is not handled, so the caller may process it.
			return false;
		}

		public bool OnUiDoubleClick(PointF location)
		{
			return false;
		}

		#endregion

		#region IDisposable Members

		public void Reinitialise()
		{
		}

		public void Dispose()
		{
		}

		#endregion
	}
}
