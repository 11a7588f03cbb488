/*
 * Draws a skinned button with separate normal and selected images and animates the change between
 * them. Activate and Deactivate only set the state and a start time. GetRenderList moves
 * Activating to Active, and Deactivating to Inactive, once the duration has passed.
 * MoreRenderingRequired tells the caller to keep requesting frames while either transition runs.
 * The selected element is drawn at full width, the normal one is narrowed by the zoom size and
 * kept centred, and the animation interpolates between the two widths.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Collections;


using GBPVR.Public;

namespace GBPVRX2.UiSupport
{
    public class UiButton
    {
        public enum State
        {
            Activating,
            Active,
            Deactivating,
            Inactive,
        }
        /// <summary>
        /// Durations are compared with differences of SkinHelper2.GetAnimationTime(), so they share
        /// its unit. Deactivation runs longer than activation.
        /// </summary>
        private const double animationDeactivationDuration=0.2;
        private const double animationActivationDuration=0.08;
        /// <summary>
        /// The width difference between the selected and the inactive rendering, in the units of
        /// position.
        /// </summary>
        const float defaultAnimationZoomSize = 1.5f;
        double animationStartTime;

        SkinHelper2 skinHelper2;
        public State buttonState=State.Inactive;
        public Image normalImage;
        public Image selectedImage;
        public String name;
        public SizeF normalSize;
        public SizeF selectedSize;
        public RectangleF position;
        public GBPVRUiElement normalUiElement;
        public GBPVRUiElement selectedUiElement;
        private float animationZoomSize = defaultAnimationZoomSize;
        /// <summary>
        /// Decided at construction from SkinHelper2.animationEnabled(). Without animation, state
        /// changes skip the transitional states.
        /// </summary>
        bool animating = true;

        private string normalButtonImageName, selectedButtonImageName;

        public UiButton(SkinHelper2 skinHelper2, String name, RectangleF position)
            : this(skinHelper2, name, position, "ButtonNormal", "ButtonSelected", new Hashtable())
        {
        }

        public UiButton(SkinHelper2 skinHelper2, String name, RectangleF position, String normalButtonImageName, String selectedButtonImageName)
            : this(skinHelper2, name, position, normalButtonImageName, selectedButtonImageName, new Hashtable())
        {
        }

        public UiButton(SkinHelper2 skinHelper2, String name, RectangleF position, Hashtable args)
            : this(skinHelper2, name, position, "ButtonNormal", "ButtonSelected", args)
        {
        }

        public UiButton(SkinHelper2 skinHelper2, String name, RectangleF position, String normalButtonImageName, String selectedButtonImageName, Hashtable args)
        {
            this.name = name;
            this.position = position;
            this.skinHelper2 = skinHelper2;
            this.normalButtonImageName = normalButtonImageName;
            this.selectedButtonImageName = selectedButtonImageName;

            args["@buttonText"] = name;
            normalImage = skinHelper2.getNamedImage(normalButtonImageName, args);
            selectedImage = skinHelper2.getNamedImage(selectedButtonImageName, args);
            normalSize = skinHelper2.getNamedImageRelativeSize(normalButtonImageName);
            selectedSize = skinHelper2.getNamedImageRelativeSize(selectedButtonImageName);

            this.animating = false;
            if ( SkinHelper2.animationEnabled() )
            {
                this.animating = true;
            }

        }

        public bool isActive()
        {
            return ( buttonState == State.Active );
        }

        /// <summary>
        /// Either entry may be null if that state has never been rendered.
        /// </summary>
        public ArrayList getDisposeList()
        {
            ArrayList returnList = new ArrayList();
            returnList.Add(normalUiElement);
            returnList.Add(selectedUiElement);

            return returnList;
        }

        public void ChangeName(string name)
        {
            this.name = name;

            Hashtable args = new Hashtable();

            args["@buttonText"] = name;
            Graphics g= Graphics.FromImage(normalImage);
            g.Clear(Color.Transparent);
            g.Dispose();

            g = Graphics.FromImage(selectedImage);
            g.Clear(Color.Transparent);
            g.Dispose();

            skinHelper2.getNamedImage(normalImage, normalButtonImageName, args);
            skinHelper2.getNamedImage(selectedImage, selectedButtonImageName, args);

            if (normalUiElement != null) normalUiElement.forceRefresh = true;
            if (selectedUiElement != null) selectedUiElement.forceRefresh = true;
        }

        public void DisableAnimation()
        {
            this.animating = false;
        }


        /// <summary>
        /// With animation on, each call restarts the grow-in, even when the button is already
        /// active.
        /// </summary>
        public void Activate()
        { 
            if (animating)
            {
                this.animationStartTime = SkinHelper2.GetAnimationTime();
                buttonState = State.Activating;
            }
            else 
            { 
                buttonState = State.Active;
            }
        }
        
        /// <summary>
        /// An inactive button stays inactive without animating. Any other state starts shrinking
        /// out from the current time.
        /// </summary>
        public void Deactivate()
        { 
            if ( animating && ( buttonState != State.Inactive ) )
            {
                this.animationStartTime = SkinHelper2.GetAnimationTime();
                buttonState = State.Deactivating;
            }
            else
            {
                buttonState = State.Inactive;
            }
        }

        public bool MoreRenderingRequired()
        {
            if (this.buttonState == State.Deactivating || 
                this.buttonState == State.Activating)
            {
                return true;
            }
            return false;
        }

        public ArrayList GetRenderList()
        {
            ArrayList returnList = new ArrayList();
            if (buttonState == State.Activating || 
                buttonState == State.Active)
            {
                if (selectedUiElement == null)
                {
                    Logger.Verbose("Creating new GBPVRUiElement (selected)");
                    selectedUiElement = new GBPVRUiElement("button-" + name + "-selected", position, selectedImage, 255);
                }

                RectangleF actualPosition = this.position;
                if (buttonState == State.Activating)
                {
                    double timetook =SkinHelper2.GetAnimationTime()-this.animationStartTime;

                    // The percentage is truncated to a whole number. Example: with zoom 1.5 and
                    // half the duration gone, percentage is 50, the width shrinks by 0.75 and X
                    // moves right by 0.375, keeping the button centred. At 100 percent the full
                    // width is reached.
                    int percentage = (int)((timetook / animationActivationDuration) * 100);
                    if (timetook >= animationActivationDuration)
                    {
                        buttonState = State.Active;
                    }
                    else
                    {
                        actualPosition.Width = actualPosition.Width - ((animationZoomSize / 100) * (100-percentage));
                        actualPosition.X = (position.X + ( ( animationZoomSize / 100 ) * ( 100 - percentage ) / 2 ) );
                    }
                }
                selectedUiElement.SetRect(actualPosition);
                returnList.Add(selectedUiElement);
            }
            else
            {
                if (normalUiElement == null)
                {
                    Logger.Verbose("Creating new GBPVRUiElement (normal)");
                    normalUiElement = new GBPVRUiElement("button-" + name, position, normalImage, 255);
                }
                RectangleF actualPosition = this.position;
                if (this.buttonState == State.Deactivating)
                {
                    double timetook = SkinHelper2.GetAnimationTime() - this.animationStartTime;
                    int percentage = (int)((timetook / animationDeactivationDuration) * 100);
                    if (timetook >= animationDeactivationDuration)
                    {
                        buttonState = State.Inactive;
                    }
                    else
                    {
                        // The reverse of activation: the width shrinks by zoom * percentage / 100
                        // and reaches the inactive width as the duration ends.
                        actualPosition.Width = actualPosition.Width - ((animationZoomSize / 100) * percentage);
                        actualPosition.X = (position.X + (((animationZoomSize) / 100) * percentage / 2));
                    }
                }
                // Also applies on the frame where deactivation finishes, so that frame already
                // uses the inactive width.
                if (buttonState == State.Inactive)
                {
                    actualPosition.Width = actualPosition.Width - animationZoomSize;
                    actualPosition.X = (position.X + (animationZoomSize / 2));
                }
                normalUiElement.SetRect(actualPosition);
                returnList.Add(normalUiElement);
            }
            return returnList;
        }

        /// <summary>
        /// A zoom of 0 forces Inactive immediately, whatever the current state, so no transition
        /// runs.
        /// </summary>
        public void SetAnimateZoomSize(float zoomSize)
        {
            this.animationZoomSize = zoomSize;
            if ( this.animationZoomSize == 0f )
            {
                this.buttonState = State.Inactive;
            }
        }

        /// <summary>
        /// Unlike getDisposeList, this skips elements that were never created.
        /// </summary>
        public void Dispose()
        {
            ArrayList disposeList=new ArrayList();
            if (normalUiElement != null) disposeList.Add(normalUiElement);
            if (selectedUiElement != null) disposeList.Add(selectedUiElement);
            PluginHelperFactory.getPluginHelper().DisposeResources(disposeList);
        }
    }
}
