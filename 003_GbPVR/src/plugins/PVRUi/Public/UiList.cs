/*
 * Builds the drawable elements for a skinned, scrollable list of folders and items, and turns key
 * presses and mouse clicks into selection changes or item activation. setItemList splits the
 * caller's entries into folders (Container) and items (Item); every flat index counts folders
 * first, so with 3 folders index 4 is itemList[1]. GetRenderList picks one of five layouts from
 * the view mode; each reads its skin placement on first use, scrolls its window to keep the
 * selection in view, and reuses drawn elements from a cache keyed by the entry's properties. The
 * key handlers and OnUiClick change the shared selection (or the page and button slot in button
 * mode) and call back to the owner to activate an entry or leave to the left. Mouse hits are
 * tested against the regions recorded by the most recent render, so clicks only resolve after a
 * render.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Collections;
using System.Windows.Forms;
using System.Xml;
using GBPVR.Public;

namespace GBPVRX2.UiSupport
{
	public class UiList
	{
        /// <summary>
        /// Once the aging list holds more than this many elements, a cache miss recycles the least
        /// recently used element instead of creating one. Because the test is "greater than", the
        /// cache grows to 41 elements: at 40 a miss still creates a new element (41), and from then
        /// on each miss removes one and inserts one, keeping it at 41.
        /// </summary>
        private const int VISIBLE_CACHE_MAXITEMS = 40;
        private GBPVR.Public.KeyCommandHelper keyHelper;
        /// <summary>
        /// Static, so it is shared by every list. When false, Ctrl+Left and Ctrl+Right are reported
        /// as unhandled in the list, details and icon views instead of paging; the button view
        /// pages on them regardless.
        /// </summary>
        private static bool useSkipKeysForPageUpDown = true;
		/// <summary>
		/// The rectangle given to the constructor; the background element is built to fill it.
		/// </summary>
		public RectangleF position;
		private XmlDocument skinDocument;
		/// <summary>
		/// Items, in the order the caller supplied them; in flat indexes they follow all folders.
		/// </summary>
		private ArrayList itemList = new ArrayList();
		/// <summary>
		/// Folders, in the order the caller supplied them; they occupy flat indexes 0 to Count-1.
		/// </summary>
		private ArrayList containerList = new ArrayList();
		/// <summary>
		/// Built only when the skin defines a "ListBackground" image; each non-button view puts it
		/// first in its render list, and it stays null otherwise.
		/// </summary>
		public GBPVRUiElement backgroundUiElement;
		private Image backgroundPicture;
		private Image foregroundImage;
        private SkinHelper skinHelper;
        private SkinHelper2 skinHelper2;
		private CommandCallback callback;
		/// <summary>
		/// The entry most recently handed to CommandCallback.ActivateItem, set just before that
		/// call.
		/// </summary>
		private object selectedObject;
		/// <summary>
		/// Flat index of the focused entry, shared by the list, details, icon and filmstrip views;
		/// it survives a view switch, where setViewMode re-clamps it. The button view tracks its
		/// own page and slot instead.
		/// </summary>
		private int selectedIndex;
		/// <summary>
		/// Decides, for the focused entry only, between the "Selected" and "SelectedInactive" skin
		/// images; unfocused entries look the same either way.
		/// </summary>
		private bool active;
        private string noItemsMessage;
        /// <summary>
        /// Maps the screen rectangle of each drawn entry to its flat index (or to its button slot
        /// in button mode). Each render replaces the table, so only the current view's rectangles
        /// are hit-tested.
        /// </summary>
        private Hashtable clickableRegions;
        /// <summary>
        /// When set, the list runs in the twelve-button page view, setViewMode is ignored, and Left
        /// or Home no longer calls ExitLeft.
        /// </summary>
        private bool mmcMode;
		public GBPVRUiElement uiElement;
		public GBPVRUiElement itemPosElement;
		public GBPVRUiElement scrollUpElement;
		public GBPVRUiElement scrollDownElement;
		public string name;
		/// <summary>
		/// Created on the first render with no entries and afterwards redrawn in place, only when
		/// the message text changes.
		/// </summary>
		private GBPVRUiElement noItemsElement;
        /// <summary>
        /// The "n/total" text last drawn into itemPosElement; GetRenderList redraws that element
        /// only when the new text differs.
        /// </summary>
        private string lastItemPosHash = "";
        private string lastNoItemMessage = "force difference";
		
		#region ViewMode
		/// <summary>
		/// GetRenderList and OnKeyDown both switch on this value to pick the layout and the key
		/// handler.
		/// </summary>
		public enum ViewMode {
            MODE_LIST          = 0x00000000,
            MODE_DETAILS       = 0x00000001,
            MODE_ICON          = 0x00000002,
            MODE_FILMSTRIP     = 0x00000003,
            MODE_MMC_BUTTONS   = 0x00000004
        }

        /// <summary>
        /// Details view is the starting layout and the one setMMCMode(false) returns to.
        /// </summary>
        private ViewMode viewMode = ViewMode.MODE_DETAILS; 
		#endregion
		
        #region SpecificModeViews
		/// <summary>
		/// Each view reads its placement from the skin on its first render. Until then its row,
		/// column and spacing fields are zero, and suggestSelectionIndex leaves that view's window
		/// untouched.
		/// </summary>
		private bool initialisedIconView = false;
		private bool initialisedMMCView = false;
		private bool initialisedListView = false;
		private bool initialisedDetailsView = false;
		private bool initialisedFilmstripView = false;
		
		/// <summary>
		/// Top-left of the first row, the vertical distance between rows, the number of rows shown,
		/// and the flat index of the first shown row.
		/// </summary>
		private PointF listViewLocation;
		private float listViewSpacing;
		private int listViewRows;
		private int listViewVisibleIndex;
		
		/// <summary>
		/// Icon grid origin, the step between columns and between rows, the grid size, and the flat
		/// index of the top-left cell. The top-left index is kept a multiple of the column count by
		/// the paging code.
		/// </summary>
		private PointF iconViewLocation;
		private float iconViewHorizontalSpacing;
		private float iconViewVerticalSpacing;
		private int iconViewRows;
		private int iconViewColumns;
		private int iconViewVisibleIndex;
		
		/// <summary>
		/// Button grid origin and cell spacing for the button view.
		/// </summary>
		private PointF mmcViewLocation;
		private float mmcViewHorizontalSpacing;
		private float mmcViewVerticalSpacing;
		private int mmcViewRows;
		private int mmcViewColumns;
        /// <summary>
        /// Flat index of the first entry on the current button page; it starts at 0 and moves in
        /// steps of 10, so it stays a multiple of 10.
        /// </summary>
        private int mmcViewVisibleIndex;
        /// <summary>
        /// Button slot 0-11 in the 3-column, 4-row grid. Slots 0-8 show page entries 0-8, slot 9 is
        /// previous page, slot 10 (the "0" key) shows page entry 9, and slot 11 is next page.
        /// </summary>
        private int mmcViewScreenIndex;
		
		/// <summary>
		/// Filmstrip origin and the flat index of its leftmost thumbnail.
		/// </summary>
		private PointF filmstripViewLocation;
		private int filmstripViewVisibleIndex;
        private float filmstripViewSpacing;
        /// <summary>
        /// Default used only until the skin's "columns" value is read on the first filmstrip
        /// render.
        /// </summary>
        private int filmstripColumns = 3;
        /// <summary>
        /// Large image of the selected entry shown beside the strip; created once and then redrawn
        /// in place.
        /// </summary>
        private GBPVRUiElement filmstripPreviewElement;
        /// <summary>
        /// Hash of the properties last drawn into the preview, used to skip redrawing when the
        /// selection's data has not changed.
        /// </summary>
        private string lastFilmstripPreviewImageHash = "";

        /// <summary>
        /// Flat index of the first shown row, row origin, row step and row count for the details
        /// view.
        /// </summary>
        private int detailsViewVisibleIndex;
        private PointF detailsViewLocation;
        private float detailsViewSpacing;
        private int detailsViewRows;
		
		#region MMCVars
		/// <summary>
		/// Twelve elements, one per button slot, laid out once and then redrawn in place.
		/// </summary>
		private ArrayList inactiveButtonElements;
        /// <summary>
        /// For each slot, the concatenated argument values last drawn into it; a slot is redrawn
        /// only when its new string differs or a FORCE_RERENDER entry is present.
        /// </summary>
        private ArrayList inactiveButtonHash;
        /// <summary>
        /// One element moved onto whichever slot is selected, so the selected look is drawn once
        /// instead of per slot.
        /// </summary>
        private GBPVRUiElement selectedButtonElement;
		private bool animating = false;
        private string selectedButtonHash = "";

		private int previousButtonIndex;
		private int selectedButtonIndex;
		private int visibleIndex;
        /// <summary>
        /// Previous and next page arrows in their usable and unusable forms, plus a placeholder
        /// image used when a slot has no picture of its own.
        /// </summary>
        private Image mmcPrevInactiveImage;
        private Image mmcPrevActiveImage;
        private Image mmcNextInactiveImage;
        private Image mmcNextActiveImage;
        private Image emptyImage;
		
        /// <summary>
        /// Top-left of slot 0 and the distances between adjacent columns and rows of buttons.
        /// </summary>
        private PointF buttonOrigin;
        private float buttonXOffset;
        private float buttonYOffset;
		#endregion
        #endregion

        #region UiList
		/// <summary>
		/// A display entry whose properties feed the skin image templates and also form its cache
		/// key. The render methods write OBJECT_TYPE and OBJECT_IMAGE into it, and the button view
		/// writes button fields, so the table changes as the list is drawn.
		/// </summary>
		public class Item
		{
			/// <summary>
			/// Setting an existing name replaces its value, because the indexer is used rather than
			/// Add.
			/// </summary>
			public Hashtable properties = new Hashtable();
			
			public void AddProperty(string name, object value)
			{
				properties[name] = value;
			}
		}
		
		/// <summary>
		/// A folder entry, held in its own list and always ordered before every Item. Its
		/// properties play the same role as an Item's.
		/// </summary>
		public class Container
		{
			public Hashtable properties = new Hashtable();
			
			public void AddProperty(string name, object value)
			{
				properties[name] = value;
			}
			
		}

        /// <summary>
        /// Hooks the owner supplies so the list can activate an entry or hand focus back when the
        /// user leaves it.
        /// </summary>
        public interface CommandCallback
        {
            /// <summary>
            /// Receives the chosen Item or Container object itself, not its index.
            /// </summary>
            void ActivateItem(object o);
            /// <summary>
            /// Called when the user leaves the list to the left (or with Home or Up in some views);
            /// never called while mmcMode is set.
            /// </summary>
            void ExitLeft();
        }
		#endregion

        /// <summary>
        /// Keeps the skin helper and reads its backing XML document, which the views later query
        /// for their placements. The background, position text and scroll arrows are each built
        /// only if the skin defines them; otherwise the field stays null and the render and click
        /// code skip it. View placements are not read here but on each view's first render.
        /// </summary>
        public UiList(SkinHelper2 skinHelper2, string name, RectangleF position, CommandCallback callback, KeyCommandHelper keyHelper)
		{
			this.name = name;
			this.position = position;
			this.callback = callback;
            this.skinHelper2 = skinHelper2;
            this.keyHelper = keyHelper;
			
            this.skinDocument = skinHelper2.getBackingDocument();
            // The background is tested for an empty named image, while the other three parts are
            // tested for a defined composite image.
            if (!skinHelper2.isNamedImageEmpty("ListBackground"))
            {
                Image listBackground = skinHelper2.getNamedImage("ListBackground", new Hashtable());

                backgroundUiElement = new GBPVRUiElement("list background", position, listBackground);

            }
            // Built with empty arguments; the real "n/total" text is drawn into it by
            // GetRenderList before it is first added.
            if (skinHelper2.checkCompositeImageDefined("ListPositionInfo"))
            {
                Hashtable args = new Hashtable();
                itemPosElement = new GBPVRUiElement("item pos info", skinHelper2.getPlacementRect("ListPositionInfo"), skinHelper2.getNamedImage("ListPositionInfo", args));
            }
            if (skinHelper2.checkCompositeImageDefined("ListScrollUp"))
            {
                Hashtable args = new Hashtable();
                scrollUpElement = new GBPVRUiElement("scroll up", skinHelper2.getPlacementRect("ListScrollUp"), skinHelper2.getNamedImage("ListScrollUp", args));
            }
            if (skinHelper2.checkCompositeImageDefined("ListScrollDown"))
            {
                Hashtable args = new Hashtable();
                scrollDownElement = new GBPVRUiElement("scroll down", skinHelper2.getPlacementRect("ListScrollDown"), skinHelper2.getNamedImage("ListScrollDown", args));
            }
		}

        /// <summary>
        /// Stops the control-left and control-right skip keys from paging up and down through lists.
        /// </summary>
        public static void DisableSkipForPageUpDown()
        {
            // Affects every UiList in the process, including lists already built, because the flag
            // is static.
            useSkipKeysForPageUpDown = false;
        }

		/// <summary>
		/// Switches the list to the twelve-button page view: buttons 1-9 and 0 show items, * and # page back and forward.
		/// </summary>
		/// <param name="mmcMode"></param>
		public void setMMCMode(bool mmcMode) {
			this.mmcMode = mmcMode;
			// Turning the mode off always switches to the details view, not to whatever view was
			// active before.
			this.viewMode = mmcMode ? ViewMode.MODE_MMC_BUTTONS : ViewMode.MODE_DETAILS;
		}
		
		/// <summary>
		/// Resets the alpha of every cached entry element to fully opaque; elements outside the
		/// cache are not touched here, but GetRenderList sets alpha on everything it returns.
		/// </summary>
		public void AboutToBecomeVisible() {
			foreach(GBPVRUiElement uiElement in itemUiCache.Values) {
				uiElement.alpha = 255;
			}			
		}

        /// <summary>
        /// When false, GetRenderList returns an empty list; key and mouse handling still run.
        /// </summary>
        private bool visible = true;

		public void setVisible(bool visible) {
			this.visible = visible;
		}

		public bool isVisible() {
		    return visible;
		}

		/// <summary>
		/// In button mode the index is the page start plus the slot, with slot 10 (the "0" button)
		/// mapped to the page's tenth entry. For example, page 20 and slot 10 give 29. Elsewhere it
		/// is the shared selection index.
		/// </summary>
		public int getSelectedItemIndex() {
			if(mmcMode) {
				int index = mmcViewVisibleIndex + mmcViewScreenIndex;
				if(mmcViewScreenIndex==10) {
					index = mmcViewVisibleIndex + 9;
				}
				return index;
			} else {
				return selectedIndex;
			}
		}
		
		/// <summary>
		/// Resolves a flat index to its folder or item; in button mode it uses the page and slot,
		/// and falls back to the shared selection index when that slot points past the end. The
		/// fallback expects at least one entry to exist.
		/// </summary>
		public object getSelectedItem() {
			if(mmcMode) {
				int index = mmcViewVisibleIndex + mmcViewScreenIndex;
				if(mmcViewScreenIndex==10) {
					index = mmcViewVisibleIndex + 9;
				}
				object o2 = null;
				// Folders fill the low indexes, so an index below the folder count picks a folder
				// and anything beyond is shifted down into the item list.
				if(index < containerList.Count) {
					o2 = containerList[index];
				} else
				if(index-containerList.Count < itemList.Count) {
					o2 = itemList[index - containerList.Count];
				}
				if(o2!=null) return o2;
			}
			object o = null;
            if (selectedIndex < containerList.Count)
            {
                o = containerList[selectedIndex];
            } else
            {
                o = itemList[selectedIndex - containerList.Count];
            }
			return o;

		}


		/// <summary>
		/// Replaces both lists with fresh ones, so later changes to the caller's list do not reach
		/// this control. Entries that are neither Item nor Container are dropped, and each kind
		/// keeps its relative order. Selection and every view's window return to the start; cached
		/// elements are kept and may be reused if the same properties appear again.
		/// </summary>
		public void setItemList(ArrayList itemList)
		{
			selectedIndex = 0;
			containerList = new ArrayList();
			this.itemList = new ArrayList();

			// A mixed input such as item, folder, item becomes containerList = [folder] and
			// itemList = [item, item], so the folder moves to flat index 0.
			foreach(object o in itemList) {
				if(o is Item) {
					this.itemList.Add(o);
				} else
				if(o is Container) {
					containerList.Add(o);
				}
			}
			 
			selectedIndex = 0;
			
			// reset visual information
			listViewVisibleIndex = 0;
            // Windows are reset so a shorter new list never leaves a view scrolled past its end.
            iconViewVisibleIndex = 0;
            filmstripViewVisibleIndex = 0;
            detailsViewVisibleIndex = 0;
			

            mmcViewVisibleIndex = 0;
            mmcViewScreenIndex = 0;
		}

		/// <summary>
		/// Returns a new list in flat-index order, folders first, so callers can index it with
		/// getSelectedItemIndex.
		/// </summary>
		public ArrayList	getItemList() {
			ArrayList itemList = new ArrayList();
			itemList.AddRange(containerList);
            itemList.AddRange(this.itemList);
			return itemList;
		}

		/// <summary>
		/// Callers can use this to tell whether a flat index is a folder (index below this count)
		/// or an item.
		/// </summary>
		public int getContainerCount() {
			return containerList.Count;
		}
		
		/// <summary>
		/// Changes only which image name the focused entry gets on the next render.
		/// </summary>
		public void Activate()
		{
			active=true;
		}
		
		public void Deactivate()
		{
			active=false;
		}


		/// <summary>
		/// Maps a hash of an entry's properties, focus and view mode to its drawn element; shared
		/// by the list, details, icon and filmstrip views.
		/// </summary>
		private Hashtable itemUiCache = new Hashtable();
		/// <summary>
		/// Cached elements ordered from most recently used (front) to least (back); the back
		/// element is the one recycled.
		/// </summary>
		private ArrayList itemUiCacheAging = new ArrayList();
		/// <summary>
		/// Reverse map from element to its current hash, needed to remove the old key when an
		/// element is recycled.
		/// </summary>
		private Hashtable itemUiElementHashMap = new Hashtable();

		/// <summary>
		/// Draws up to listViewRows consecutive entries as a vertical column starting at the window
		/// index, taking each one from the cache or drawing it, and records each row's rectangle
		/// for hit-testing. With no entries it shows only the background and the no-items message.
		/// </summary>
		public ArrayList GetRenderListForListView()
		{
			// The flag is set before parsing, so the placement is read only on the first call.
			if(!initialisedListView)
			{
				initialisedListView = true;
				// The placement's "loc" attribute holds "x,y"; for example "10.5, 20" splits at
				// the comma into x 10.5 and y 20. Invariant number format makes '.' the decimal
				// mark whatever the machine's locale.
				string path = "/settings/Placements/Placement[@name=\"ListView\"]";
				Logger.Verbose("loading " + path);
				XmlNode skinPlacement = skinDocument.SelectSingleNode(path);
				string commaSep = skinPlacement.Attributes.GetNamedItem("loc").InnerText;
                float x = float.Parse(commaSep.Substring(0, commaSep.IndexOf(",")).Trim(), NumberFormatInfo.InvariantInfo);
                float y = float.Parse(commaSep.Substring(commaSep.IndexOf(",") + 1).Trim(), NumberFormatInfo.InvariantInfo);
                listViewLocation = new PointF(x, y);
				listViewSpacing = float.Parse(skinPlacement.Attributes.GetNamedItem("spacing").InnerText, NumberFormatInfo.InvariantInfo);
				listViewRows = int.Parse(skinPlacement.Attributes.GetNamedItem("rows").InnerText, NumberFormatInfo.InvariantInfo);
			}
            // A new table each render, so rectangles from an earlier render or another view cannot
            // be hit.
            clickableRegions = new Hashtable();
			ArrayList renderList = new ArrayList();

			// The background, if any, is added first so that it precedes every entry in the list.
			if(backgroundUiElement!=null) {
				renderList.Add(backgroundUiElement);
			}
            
            // The no-items message is drawn through the skin's "NoItemsMessage" template with the
            // current message text as "@noItemsMessage".
            if (containerList.Count == 0 && itemList.Count == 0)
            {
                // Add in the no items message
                Hashtable args = new Hashtable();
                args["@noItemsMessage"] = noItemsMessage;
                if (noItemsElement == null)
                {
                    noItemsElement = new GBPVRUiElement("no items messge", skinHelper2.getPlacementRect("NoItemsMessage"), skinHelper2.getNamedImage("NoItemsMessage", args));
                } else
                {
                    // Reuses the existing image: clears it to transparent and redraws the template
                    // into it, then flags a refresh so the new pixels are picked up.
                    if (lastNoItemMessage != noItemsMessage)
                    {
                        Graphics gfx = Graphics.FromImage(noItemsElement.image);
                        gfx.Clear(Color.Transparent);
                        skinHelper2.getNamedImage(noItemsElement.image, "NoItemsMessage", args);
                        noItemsElement.forceRefresh = true;
                    }
                }
                lastNoItemMessage = noItemsMessage;
                renderList.Add(noItemsElement);
            } else
            {

                // determine which objects are visible on the screen
                if (listViewVisibleIndex + listViewRows <= selectedIndex)
                {
                    listViewVisibleIndex = selectedIndex - listViewRows + 1;
                }
                // Scrolls up so the selection becomes the first row when it lies above the window.
                if (selectedIndex < listViewVisibleIndex)
                {
                    listViewVisibleIndex = selectedIndex;
                }
                for (int i = 0; i < listViewRows; i++)
                {
                    // Stops early on the last page when fewer entries remain than there are rows.
                    if (listViewVisibleIndex + i >= itemList.Count + containerList.Count)
                    {
                        break;
                    }
                    object o;
                    if (listViewVisibleIndex + i < containerList.Count)
                    {
                        o = containerList[listViewVisibleIndex + i];
                    }
                    else
                    {
                        o = itemList[listViewVisibleIndex + i - containerList.Count];
                    }

                    // Only the row whose flat index equals the selection is focused; its image
                    // name then depends on whether the list is active.
                    bool isFocused = false;
                    if (listViewVisibleIndex + i == selectedIndex)
                    {
                        isFocused = true;
                    }
                    Hashtable args = null;
                    String imageName = "";
                    if (o is Item)
                    {
                        Item item = (Item)o;
                        // The type and chosen image name are written into the entry's own
                        // properties, so they reach the skin template and also change the cache
                        // key when focus or activity changes.
                        item.properties["OBJECT_TYPE"] = "Item";
                        if (isFocused && active)
                        {
                            imageName = "ListViewSelectedItem";
                        }
                        else if (isFocused && !active)
                        {
                            imageName = "ListViewSelectedInactiveItem";
                        }
                        else
                        {
                            imageName = "ListViewNormalItem";
                        }
                        item.properties["OBJECT_IMAGE"] = imageName;
                        args = item.properties;
                    }
                    else if (o is Container)
                    {
                        Container container = (Container)o;
                        container.properties["OBJECT_TYPE"] = "Container";
                        if (isFocused && active)
                        {
                            imageName = "ListViewSelectedFolder";
                        }
                        else if (isFocused && !active)
                        {
                            imageName = "ListViewSelectedInactiveFolder";
                        }
                        else
                        {
                            imageName = "ListViewNormalFolder";
                        }
                        container.properties["OBJECT_IMAGE"] = imageName;
                        args = container.properties;
                    }
                    // Different focus, active state or view mode give different keys, so each look
                    // of an entry is cached separately.
                    string hashString = this.GetHashString(args, isFocused);

                    float x = listViewLocation.X;
                    float y = listViewLocation.Y;
                    // Every row uses the size of the "ListView" placement rectangle; only its
                    // vertical offset (row number times spacing) differs.
                    SizeF size = skinHelper2.getPlacementRect("ListView").Size;
                    GBPVRUiElement element = null;

                    if (itemUiCache.ContainsKey(hashString))
                    {
                        element = (GBPVRUiElement)itemUiCache[hashString];
                        // need to set the position...
                        RectangleF r = new RectangleF(x, y + ((float)i * listViewSpacing), size.Width, size.Height);
                        // A cache hit is only repositioned, since the same entry may appear on a
                        // different row after scrolling.
                        element.SetRect(r);

                        // Moving the element to the front marks it as most recently used, so it is
                        // the last to be recycled.
                        itemUiCacheAging.Remove(element);
                        itemUiCacheAging.Insert(0, element);
                    }
                    else
                    {
                        RectangleF r = new RectangleF(x, y + ((float)i * listViewSpacing), size.Width, size.Height);
                        Size eleSize = skinHelper2.getNamedImagePixelSize(imageName);

                        // A cache miss past the size limit reuses the least recently used element
                        // rather than allocating a new image.
                        if (itemUiCacheAging.Count > VISIBLE_CACHE_MAXITEMS)
                        {
                            // recycle the old element
                            element = (GBPVRUiElement)itemUiCacheAging[itemUiCacheAging.Count - 1];
                            // Both the hash-to-element and element-to-hash entries of the old
                            // owner are removed before the element is re-registered under the new
                            // hash.
                            string oldHashString = (string)itemUiElementHashMap[element];
                            itemUiCache.Remove(oldHashString);
                            itemUiElementHashMap.Remove(element);
                            itemUiCacheAging.RemoveAt(itemUiCacheAging.Count - 1);

                            element.SetRect(r);

                            // A new image is made only when the skin image's pixel size differs
                            // from the recycled one; otherwise the existing bitmap is cleared and
                            // redrawn to avoid reallocating.
                            if (eleSize != element.image.Size)
                            {
                                Logger.Verbose("image size changed from cached image....recreating new cached image");
                                element.image = skinHelper2.getNamedImage(imageName, args);
                            }
                            else
                            {

                                Graphics itemGraphics = Graphics.FromImage(element.image);
                                itemGraphics.Clear(Color.Transparent);
                                itemGraphics.Dispose();

                                Logger.Verbose("Redrawing image....");
                                skinHelper2.getNamedImage(element.image, imageName, args);
                            }
                            // Set on every recycled element, because its pixels or image changed
                            // under the same element object.
                            element.forceRefresh = true;
                        }
                        else
                        {
                            Image itemImage = null;
                            Logger.Verbose("drawing image....");
                            itemImage = skinHelper2.getNamedImage(imageName, args);
                            element = new GBPVRUiElement(imageName, r, itemImage);
                        }
                        // The new or recycled element is registered in all three structures and
                        // placed at the front of the aging list.
                        itemUiCache[hashString] = element;
                        itemUiCacheAging.Insert(0, element);
                        itemUiElementHashMap[element] = hashString;
                    }

                    // Resets any fade applied elsewhere so the row is drawn fully opaque.
                    element.alpha = 255;
                    renderList.Add(element);

                    // The row's rectangle maps back to its flat index, which OnUiClick then
                    // assigns to the selection.
                    clickableRegions.Add(element.rect, (listViewVisibleIndex + i));
                }
            }
			return renderList;
		}

        /// <summary>
        /// Stored only; the next empty render compares it with the last drawn text and redraws the
        /// message if it changed.
        /// </summary>
        public void setNoItemsMessage(string message)
        {
            noItemsMessage = message;
        }

        public ViewMode getViewMode()
        {
            return viewMode;
        }

        /// <summary>
        /// Ignored in button mode. The current selection is passed back through
        /// suggestSelectionIndex so it is re-clamped and the new view's window is moved to show it.
        /// </summary>
        public void setViewMode(ViewMode mode)
        {
            if (mmcMode) return;

            viewMode = mode;
            // The new view's window is only moved if that view has rendered before; otherwise its
            // first render positions it.
            suggestSelectionIndex(selectedIndex);           // try to preserve the current selection

        }

        /// <summary>
        /// Clamps the requested index into the list (negatives become 0, too-large values become
        /// the last entry, and no entries gives 0), then shifts only the current view's window so
        /// the selection is visible. Views that have not yet rendered return early, since their row
        /// and column counts are still zero.
        /// </summary>
        public void suggestSelectionIndex(int index)
        {
            // A negative request such as -3 is treated as 0.
            if (index < 0) index = 0;
            if (index < itemList.Count + containerList.Count)
            {
                selectedIndex = index;
            }
            else
            {
                selectedIndex = Math.Max(0, itemList.Count + containerList.Count - 1);
            }
            // Any exception from the window arithmetic is swallowed, leaving the already clamped
            // selection in place.
            try
            {
                switch (viewMode)
                {
                    case ViewMode.MODE_LIST:
                        if (!initialisedListView)
                        {
                            return;
                        }
                        // List view scrolls up to put the selection on the first row, or down to
                        // put it on the last row, as in the render method.
                        if (selectedIndex < listViewVisibleIndex)
                        {
                            listViewVisibleIndex = selectedIndex;
                        }
                        if (selectedIndex >= (listViewVisibleIndex + listViewRows))
                        {
                            listViewVisibleIndex = selectedIndex - (listViewRows - 1);
                        }

                        break;
                    case ViewMode.MODE_DETAILS:
                        if (!initialisedDetailsView)
                        {
                            return;
                        }
                        if (selectedIndex < detailsViewVisibleIndex)
                        {
                            detailsViewVisibleIndex = selectedIndex;
                        }

                        if (selectedIndex >= (detailsViewVisibleIndex + detailsViewRows))
                        {
                            detailsViewVisibleIndex = selectedIndex - (detailsViewRows - 1);
                        }
                        break;
                    case ViewMode.MODE_ICON:
                        if (!initialisedIconView)
                        {
                            return;
                        }
                        // Icon windows always start at a row boundary: with 4 columns, a selection
                        // of 6 above the window gives a window of 4.
                        if (selectedIndex < iconViewVisibleIndex)
                        {
                            iconViewVisibleIndex = (selectedIndex / iconViewColumns) * iconViewColumns;
                        }
                        // When the selection is below the grid, the window is set so its row is
                        // the bottom row. For example with 4 columns and 3 rows, selection 17
                        // gives row start 16, then two steps back give 8, showing 8-19.
                        if (selectedIndex >= (iconViewVisibleIndex + (iconViewColumns * iconViewRows)))
                        {
                            iconViewVisibleIndex = (selectedIndex / iconViewColumns) * iconViewColumns;
                            // Each step back is skipped once the window reaches the first row, so
                            // it never goes below 0.
                            for (int i = 0; i < (iconViewRows - 1); i++)
                            {
                                if (iconViewVisibleIndex >= iconViewColumns)
                                {
                                    iconViewVisibleIndex -= iconViewColumns;
                                }
                            }
                        }
                        break;
                    case ViewMode.MODE_MMC_BUTTONS:
                        if (!initialisedMMCView)
                        {
                            return;
                        }
                        // Restarts from page 0 and advances in steps of 10 until the selection
                        // falls on the page; selection 23 lands on page 20.
                        if ((selectedIndex >= (mmcViewVisibleIndex + 10)) || (selectedIndex < mmcViewVisibleIndex))
                        {
                            // step through pages of 10 until the selection index is inside the visible range
                            mmcViewVisibleIndex = 0;
                            while ((selectedIndex >= (mmcViewVisibleIndex + 10)) || (selectedIndex < mmcViewVisibleIndex))
                            {
                                mmcViewVisibleIndex += 10;
                            }
                        }
                        // The slot is the position on the page, except that the tenth entry lives
                        // on slot 10 (the "0" button) because slot 9 is the previous page button.
                        // Selection 19 gives page 10 and slot 10.
                        mmcViewScreenIndex = selectedIndex % 10;
                        if (mmcViewScreenIndex == 9)
                        {
                            mmcViewScreenIndex = 10;
                        }
                        break;
                    case ViewMode.MODE_FILMSTRIP:
                        if (!initialisedFilmstripView)
                        {
                            return;
                        }
                        // The filmstrip window slides by single entries: with 3 columns, window 0
                        // and selection 5, it becomes 3 and shows 3-5.
                        if (selectedIndex < filmstripViewVisibleIndex)
                        {
                            filmstripViewVisibleIndex = selectedIndex;
                        }
                        if (selectedIndex >= (filmstripViewVisibleIndex + filmstripColumns))
                        {
                            filmstripViewVisibleIndex = selectedIndex - (filmstripColumns - 1);
                        }
                        break;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Same layout and caching as the list view, but with the "DetailsView" placement and
        /// details image names. It also keeps the window from starting below 0.
        /// </summary>
        public ArrayList GetRenderListForDetailsView()
        {
            if (!initialisedDetailsView)
            {
                initialisedDetailsView = true;
                string path = "/settings/Placements/Placement[@name=\"DetailsView\"]";
                Logger.Verbose("loading " + path);
                XmlNode skinPlacement = skinDocument.SelectSingleNode(path);
                string commaSep = skinPlacement.Attributes.GetNamedItem("loc").InnerText;
                float x = float.Parse(commaSep.Substring(0, commaSep.IndexOf(",")).Trim(), NumberFormatInfo.InvariantInfo);
                float y = float.Parse(commaSep.Substring(commaSep.IndexOf(",") + 1).Trim(), NumberFormatInfo.InvariantInfo);
                detailsViewLocation = new PointF(x, y);
                detailsViewSpacing = float.Parse(skinPlacement.Attributes.GetNamedItem("spacing").InnerText, NumberFormatInfo.InvariantInfo);
                detailsViewRows = int.Parse(skinPlacement.Attributes.GetNamedItem("rows").InnerText, NumberFormatInfo.InvariantInfo);
            }
            clickableRegions = new Hashtable();
            ArrayList renderList = new ArrayList();

            if (backgroundUiElement != null)
            {
                renderList.Add(backgroundUiElement);
            }
            if (containerList.Count == 0 && itemList.Count == 0)
            {
                // Add in the no items message
                Hashtable args = new Hashtable();
                args["@noItemsMessage"] = noItemsMessage;
                if (noItemsElement == null)
                {
                    noItemsElement = new GBPVRUiElement("no items messge", skinHelper2.getPlacementRect("NoItemsMessage"), skinHelper2.getNamedImage("NoItemsMessage", args));
                }
                else
                {
                    if (lastNoItemMessage != noItemsMessage)
                    {
                        Graphics gfx = Graphics.FromImage(noItemsElement.image);
                        gfx.Clear(Color.Transparent);
                        skinHelper2.getNamedImage(noItemsElement.image, "NoItemsMessage", args);
                        noItemsElement.forceRefresh = true;
                    }
                }
                lastNoItemMessage = noItemsMessage;
                renderList.Add(noItemsElement);
            }
            else
            {
                // Scrolls to keep the selection on screen: with 6 rows, window 0 and selection 9,
                // the window becomes 4 and shows 4-9.
                if (detailsViewVisibleIndex + detailsViewRows <= selectedIndex)
                {
                    detailsViewVisibleIndex = selectedIndex - detailsViewRows + 1;
                }
                if (selectedIndex < detailsViewVisibleIndex)
                {
                    detailsViewVisibleIndex = selectedIndex;
                }
                Logger.Verbose("selectedIndex = " + selectedIndex + "     detailsViewVisibleIndex = " + detailsViewVisibleIndex);
                // Keeps the window from starting before the first entry.
                if (detailsViewVisibleIndex < 0)
                {
                    detailsViewVisibleIndex = 0;
                }
                // Rows are stacked downward from the placement origin by detailsViewSpacing, one
                // entry per row, until the rows or the entries run out.
                for (int i = 0; i < detailsViewRows; i++)
                {
                    if (detailsViewVisibleIndex + i >= itemList.Count + containerList.Count)
                    {
                        break;
                    }
                    object o;
                    if (detailsViewVisibleIndex + i < containerList.Count)
                    {
                        o = containerList[detailsViewVisibleIndex + i];
                    }
                    else
                    {
                        o = itemList[detailsViewVisibleIndex + i - containerList.Count];
                    }

                    bool isFocused = false;
                    if (detailsViewVisibleIndex + i == selectedIndex)
                    {
                        isFocused = true;
                    }
                    Hashtable args = null;
                    String imageName = "";
                    if (o is Item)
                    {
                        Item item = (Item)o;
                        item.properties["OBJECT_TYPE"] = "Item";
                        if (isFocused && active)
                        {
                            imageName = "DetailsViewSelectedItem";
                        }
                        else if (isFocused && !active)
                        {
                            imageName = "DetailsViewSelectedInactiveItem";
                        }
                        else
                        {
                            imageName = "DetailsViewNormalItem";
                        }
                        item.properties["OBJECT_IMAGE"] = imageName;
                        args = item.properties;
                    }
                    else if (o is Container)
                    {
                        Container container = (Container)o;
                        container.properties["OBJECT_TYPE"] = "Container";
                        if (isFocused && active)
                        {
                            imageName = "DetailsViewSelectedFolder";
                        }
                        else if (isFocused && !active)
                        {
                            imageName = "DetailsViewSelectedInactiveFolder";
                        }
                        else
                        {
                            imageName = "DetailsViewNormalFolder";
                        }
                        container.properties["OBJECT_IMAGE"] = imageName;
                        args = container.properties;
                    }
                    // Because the hash ends with the view mode name, the same entry drawn in list
                    // view and in details view is cached as two separate elements.
                    string hashString = this.GetHashString(args, isFocused);

                    float x = detailsViewLocation.X;
                    float y = detailsViewLocation.Y;
                    SizeF size = skinHelper2.getPlacementRect("DetailsView").Size;
                    GBPVRUiElement element = null;

                    // Hit, recycle and create follow the same three paths as the list view,
                    // sharing the same cache and aging list.
                    if (itemUiCache.ContainsKey(hashString))
                    {
                        element = (GBPVRUiElement)itemUiCache[hashString];
                        // need to set the position...
                        RectangleF r = new RectangleF(x, y + ((float)i * detailsViewSpacing), size.Width, size.Height);
                        element.SetRect(r);
                        itemUiCacheAging.Remove(element);
                        itemUiCacheAging.Insert(0, element);
                    }
                    else
                    {
                        RectangleF r = new RectangleF(x, y + ((float)i * detailsViewSpacing), size.Width, size.Height);
                        Size eleSize = skinHelper2.getNamedImagePixelSize(imageName);

                        if (itemUiCacheAging.Count > VISIBLE_CACHE_MAXITEMS)
                        {
                            // recycle the old element
                            element = (GBPVRUiElement)itemUiCacheAging[itemUiCacheAging.Count - 1];
                            string oldHashString = (string)itemUiElementHashMap[element];
                            itemUiCache.Remove(oldHashString);
                            itemUiElementHashMap.Remove(element);
                            itemUiCacheAging.RemoveAt(itemUiCacheAging.Count - 1);

                            element.SetRect(r);

                            if (eleSize != element.image.Size)
                            {
                                Logger.Verbose("image size changed from cached image....recreating new cached image");
                                element.image = skinHelper2.getNamedImage(imageName, args);
                            }
                            else
                            {


                                Graphics itemGraphics = Graphics.FromImage(element.image);
                                itemGraphics.Clear(Color.Transparent);
                                itemGraphics.Dispose();

                                Logger.Verbose("Redrawing image....");
                                skinHelper2.getNamedImage(element.image, imageName, args);
                            }
                            element.forceRefresh = true;
                        }
                        else
                        {
                            Image itemImage = null;
                            Logger.Verbose("drawing image....");
                            itemImage = skinHelper2.getNamedImage(imageName, args);
                            element = new GBPVRUiElement(imageName, r, itemImage);
                        }
                        itemUiCache[hashString] = element;
                        itemUiCacheAging.Insert(0, element);
                        itemUiElementHashMap[element] = hashString;
                    }
                    element.alpha = 255;
                    renderList.Add(element);

                    // The rectangle maps back to the flat index of this row for mouse selection.
                    clickableRegions.Add(element.rect, (detailsViewVisibleIndex + i));
                }
            }
            return renderList;
        }

        /// <summary>
        /// Fills a grid left to right and then top to bottom, starting at the window's top-left
        /// entry, until all rows are used or entries run out. This method does not move the window;
        /// the icon key handlers and suggestSelectionIndex keep the selection inside it. With no
        /// entries it shows only the background and the no-items message.
        /// </summary>
        public ArrayList GetRenderListForIconView()
        {
            if (!initialisedIconView)
            {
                initialisedIconView = true;
                string path = "/settings/Placements/Placement[@name=\"IconView\"]";
                Logger.Verbose("loading " + path);
                XmlNode skinPlacement = skinDocument.SelectSingleNode(path);
                string commaSep = skinPlacement.Attributes.GetNamedItem("loc").InnerText;
                float x = float.Parse(commaSep.Substring(0, commaSep.IndexOf(",")).Trim(), NumberFormatInfo.InvariantInfo);
                float y = float.Parse(commaSep.Substring(commaSep.IndexOf(",") + 1).Trim(), NumberFormatInfo.InvariantInfo);
                iconViewLocation = new PointF(x, y);
                // Rows and columns are parsed without an explicit number format, unlike the
                // spacing values below.
                iconViewRows = int.Parse(skinPlacement.Attributes.GetNamedItem("rows").InnerText);
                iconViewColumns = int.Parse(skinPlacement.Attributes.GetNamedItem("columns").InnerText);
                iconViewHorizontalSpacing = float.Parse(skinPlacement.Attributes.GetNamedItem("horizontalSpacing").InnerText, NumberFormatInfo.InvariantInfo);
                iconViewVerticalSpacing = float.Parse(skinPlacement.Attributes.GetNamedItem("verticalSpacing").InnerText, NumberFormatInfo.InvariantInfo);
            }
            clickableRegions = new Hashtable();
            ArrayList renderList = new ArrayList();

            if (backgroundUiElement != null)
            {
                renderList.Add(backgroundUiElement);
            }

            if (containerList.Count == 0 && itemList.Count == 0)
            {
                // Add in the no items message
                Hashtable args = new Hashtable();
                args["@noItemsMessage"] = noItemsMessage;
                if (noItemsElement == null)
                {
                    noItemsElement = new GBPVRUiElement("no items messge", skinHelper2.getPlacementRect("NoItemsMessage"), skinHelper2.getNamedImage("NoItemsMessage", args));
                }
                else
                {
                    if (lastNoItemMessage != noItemsMessage)
                    {
                        Graphics gfx = Graphics.FromImage(noItemsElement.image);
                        gfx.Clear(Color.Transparent);
                        skinHelper2.getNamedImage(noItemsElement.image, "NoItemsMessage", args);
                        noItemsElement.forceRefresh = true;
                    }
                }
                lastNoItemMessage = noItemsMessage;
                renderList.Add(noItemsElement);
            }
            else
            {
                // renderIndex walks the flat list while columns and rows track the grid cell it
                // lands in.
                int renderIndex = iconViewVisibleIndex;
                int columns = 0;
                int rows = 0;

                while ((rows < iconViewRows) && (renderIndex < (containerList.Count + itemList.Count)))
                {
                    object o;
                    if (renderIndex < containerList.Count)
                    {
                        o = containerList[renderIndex];
                    }
                    else
                    {
                        o = itemList[renderIndex - containerList.Count];
                    }

                    bool isFocused = false;
                    // The cell's flat index is recomputed from row and column; it always equals
                    // renderIndex here.
                    if ((iconViewVisibleIndex + (rows * iconViewColumns) + columns) == selectedIndex)
                    {
                        isFocused = true;
                    }
                    Hashtable args = null;
                    String imageName = "";
                    if (o is Item)
                    {
                        Item item = (Item)o;
                        item.properties["OBJECT_TYPE"] = "Item";
                        if (isFocused && active)
                        {
                            imageName = "IconViewSelectedItem";
                        }
                        else if (isFocused && !active)
                        {
                            imageName = "IconViewSelectedInactiveItem";
                        }
                        else
                        {
                            imageName = "IconViewNormalItem";
                        }
                        item.properties["OBJECT_IMAGE"] = imageName;
                        args = item.properties;
                    }
                    else
                    {
                        // Anything that is not an Item is taken to be a Container, since
                        // setItemList admits only those two types.
                        Container container = (Container)o;
                        container.properties["OBJECT_TYPE"] = "Container";
                        if (isFocused && active)
                        {
                            imageName = "IconViewSelectedFolder";
                        }
                        else if (isFocused && !active)
                        {
                            imageName = "IconViewSelectedInactiveFolder";
                        }
                        else
                        {
                            imageName = "IconViewNormalFolder";
                        }
                        container.properties["OBJECT_IMAGE"] = imageName;
                        args = container.properties;
                    }
                    string hashString = this.GetHashString(args, isFocused);
                    float x = iconViewLocation.X;
                    float y = iconViewLocation.Y;
                    SizeF size = skinHelper2.getPlacementRect("IconView").Size;
                    GBPVRUiElement element = null;
                    if (itemUiCache.ContainsKey(hashString))
                    {
                        element = (GBPVRUiElement)itemUiCache[hashString];
                        // A cell's position is the origin plus column times horizontal spacing and
                        // row times vertical spacing; with 4 columns, the window's seventh cell
                        // (row 1, column 2) sits at X + 2*h and Y + v.
                        RectangleF r = new RectangleF(x + ((float)columns * iconViewHorizontalSpacing), y + ((float)rows * iconViewVerticalSpacing), size.Width, size.Height);
                        element.SetRect(r);

                        itemUiCacheAging.Remove(element);
                        itemUiCacheAging.Insert(0, element);
                    }
                    else
                    {
                        RectangleF r = new RectangleF(x + ((float)columns * iconViewHorizontalSpacing), y + ((float)rows * iconViewVerticalSpacing), size.Width, size.Height);
                        Size eleSize = skinHelper2.getNamedImagePixelSize(imageName);

                        if (itemUiCacheAging.Count > VISIBLE_CACHE_MAXITEMS)
                        {
                            // recycle the old element
                            element = (GBPVRUiElement)itemUiCacheAging[itemUiCacheAging.Count - 1];
                            string oldHashString = (string)itemUiElementHashMap[element];

                            itemUiCache.Remove(oldHashString);
                            itemUiElementHashMap.Remove(element);
                            itemUiCacheAging.RemoveAt(itemUiCacheAging.Count - 1);

                            element.SetRect(r);

                            if (eleSize != element.image.Size)
                            {
                                Logger.Verbose("image size changed from cached image....recreating new cached image");
                                element.image = skinHelper2.getNamedImage(imageName, args);
                            }
                            else
                            {
                                Graphics itemGraphics = Graphics.FromImage(element.image);
                                itemGraphics.Clear(Color.Transparent);
                                itemGraphics.Dispose();

                                Logger.Verbose("Redrawing image....");
                                skinHelper2.getNamedImage(element.image, imageName, args);
                            }
                            element.forceRefresh = true;
                        }
                        else
                        {
                            Image itemImage = null;
                            Logger.Verbose("drawing image....");
                            itemImage = skinHelper2.getNamedImage(imageName, args);
                            element = new GBPVRUiElement(imageName, r, itemImage);
                        }

                        // The key is rebuilt from the properties as they were drawn, before a
                        // FORCE_RERENDER entry is removed; removing it makes the next render
                        // compute a key without that entry.
                        hashString = this.GetHashString(args, isFocused);
                        if (args.ContainsKey("FORCE_RERENDER"))
                        {
                            args.Remove("FORCE_RERENDER");
                        }
                        itemUiCache[hashString] = element;
                        itemUiCacheAging.Insert(0, element);
                        itemUiElementHashMap[element] = hashString;
                    }
                    element.alpha = 255;
                    renderList.Add(element);

                    // Records the cell's flat index for mouse selection.
                    clickableRegions.Add(element.rect, (iconViewVisibleIndex + (rows * iconViewColumns) + columns));

                    // After the last column the cell wraps to column 0 of the next row; the while
                    // condition ends the loop once all rows are used.
                    renderIndex++;
                    columns++;
                    if (columns == iconViewColumns)
                    {
                        rows++;
                        columns = 0;
                    }
                }
            }
            // Logs each element's alpha for tracing.
            foreach (GBPVRUiElement el in renderList)
            {
                Logger.Verbose("AddingListItem: alpha = " + el.alpha);
            }
            return renderList;
        }

        /// <summary>
        /// Shows one horizontal strip of up to filmstripColumns thumbnails plus a large preview of
        /// the selected entry. It moves its own window so the selection stays in the strip, and
        /// positions thumbnails by stepping x across. With no entries it shows the background and
        /// the no-items message instead.
        /// </summary>
        public ArrayList GetRenderListForFilmstripView()
        {
            if (!initialisedFilmstripView)
            {
                initialisedFilmstripView = true;
                string path = "/settings/Placements/Placement[@name=\"FilmstripView\"]";
                Logger.Verbose("loading " + path);
                XmlNode skinPlacement = skinDocument.SelectSingleNode(path);
                string commaSep = skinPlacement.Attributes.GetNamedItem("loc").InnerText;
                float x = float.Parse(commaSep.Substring(0, commaSep.IndexOf(",")).Trim(), NumberFormatInfo.InvariantInfo);
                float y = float.Parse(commaSep.Substring(commaSep.IndexOf(",") + 1).Trim(), NumberFormatInfo.InvariantInfo);
                filmstripViewLocation = new PointF(x, y);
                // Replaces the default column count with the skin's value on the first render.
                filmstripColumns = int.Parse(skinPlacement.Attributes.GetNamedItem("columns").InnerText);
                filmstripViewSpacing = float.Parse(skinPlacement.Attributes.GetNamedItem("spacing").InnerText, NumberFormatInfo.InvariantInfo);
            }
            clickableRegions = new Hashtable();
            ArrayList renderList = new ArrayList();

            if (backgroundUiElement != null)
            {
                renderList.Add(backgroundUiElement);
            }
            // The total of folders and items bounds both the strip's window and its loop.
            int totalItems = itemList.Count + containerList.Count;
            if (totalItems == 0)
            {
                // Add in the no items message
                Hashtable args = new Hashtable();
                args["@noItemsMessage"] = noItemsMessage;
                if (noItemsElement == null)
                {
                    noItemsElement = new GBPVRUiElement("no items messge", skinHelper2.getPlacementRect("NoItemsMessage"), skinHelper2.getNamedImage("NoItemsMessage", args));
                }
                else
                {
                    if (lastNoItemMessage != noItemsMessage)
                    {
                        Graphics gfx = Graphics.FromImage(noItemsElement.image);
                        gfx.Clear(Color.Transparent);
                        skinHelper2.getNamedImage(noItemsElement.image, "NoItemsMessage", args);
                        noItemsElement.forceRefresh = true;
                    }
                }
                lastNoItemMessage = noItemsMessage;
                renderList.Add(noItemsElement);
            }
            else
            {
                // The window slides by single entries to keep the selection visible, the same rule
                // suggestSelectionIndex applies for this view.
                if (selectedIndex < filmstripViewVisibleIndex)
                {
                    filmstripViewVisibleIndex = selectedIndex;
                }
                if (selectedIndex >= (filmstripViewVisibleIndex + filmstripColumns))
                {
                    filmstripViewVisibleIndex = selectedIndex - (filmstripColumns - 1);
                }

                // The strip's end is clamped to the list length: 3 columns from window 4 in a
                // 6-entry list give indexes 4 and 5 only.
                int endIndex = filmstripViewVisibleIndex + filmstripColumns;
                if (endIndex > totalItems)
                {
                    endIndex = totalItems;
                }


                Hashtable selectedArgs;

                // The preview draws from the selected entry's properties, found through the
                // folders-first flat index.
                if (selectedIndex >= containerList.Count)
                {
                    object o = itemList[selectedIndex - containerList.Count];
                    Item item = (Item)o;
                    selectedArgs = item.properties;
                }
                else
                {
                    object o = containerList[selectedIndex];
                    Container container = (Container)o;
                    selectedArgs = container.properties;
                }
                // The preview element is created once and later redrawn in place only when the
                // hash of the selection's properties changes, for example when a different entry
                // becomes selected.
                if (filmstripPreviewElement == null)
                {
                    filmstripPreviewElement = new GBPVRUiElement("film strip preview image", skinHelper2.getPlacementRect("FilmstripSelectedPreview"), skinHelper2.getNamedImage("FilmstripSelectedPreview", selectedArgs));
                    lastFilmstripPreviewImageHash = GetHashString(selectedArgs, false);
                } else
                {
                    // The unfocused form of the hash is used, since the preview is always the
                    // selected entry.
                    String newHash = GetHashString(selectedArgs, false);
                    if (newHash != lastFilmstripPreviewImageHash)
                    {
                        lastFilmstripPreviewImageHash = newHash;
                        Graphics gfx = Graphics.FromImage(filmstripPreviewElement.image);
                        gfx.Clear(Color.Transparent);
                        skinHelper2.getNamedImage(filmstripPreviewElement.image, "FilmstripSelectedPreview", selectedArgs);
                        filmstripPreviewElement.forceRefresh = true;
                    }
                }
                // The preview is added before the thumbnails, right after the background.
                renderList.Add(filmstripPreviewElement);

                // Only x advances between thumbnails; every thumbnail shares the placement's y.
                float x = filmstripViewLocation.X;
                for (int renderIndex = filmstripViewVisibleIndex; renderIndex < endIndex; renderIndex++)
                {
                    object o;
                    if (renderIndex < containerList.Count)
                    {
                        o = containerList[renderIndex];
                    }
                    else
                    {
                        o = itemList[renderIndex - containerList.Count];
                    }

                    bool isFocused = false;
                    if (renderIndex == selectedIndex)
                    {
                        isFocused = true;
                    }
                    Hashtable args = null;
                    String imageName = "";
                    if (o is Item)
                    {
                        Item item = (Item)o;
                        item.properties["OBJECT_TYPE"] = "Item";
                        if (isFocused && active)
                        {
                            imageName = "FilmstripViewSelectedItem";
                        }
                        else if (isFocused && !active)
                        {
                            imageName = "FilmstripViewSelectedInactiveItem";
                        }
                        else
                        {
                            imageName = "FilmstripViewNormalItem";
                        }
                        item.properties["OBJECT_IMAGE"] = imageName;
                        args = item.properties;
                    }
                    else
                    {
                        Container container = (Container)o;
                        container.properties["OBJECT_TYPE"] = "Container";
                        if (isFocused && active)
                        {
                            imageName = "FilmstripViewSelectedFolder";
                        }
                        else if (isFocused && !active)
                        {
                            imageName = "FilmstripViewSelectedInactiveFolder";
                        }
                        else
                        {
                            imageName = "FilmstripViewNormalFolder";
                        }
                        container.properties["OBJECT_IMAGE"] = imageName;
                        args = container.properties;
                    }
                    string hashString = this.GetHashString(args, isFocused);

                    float i = filmstripViewLocation.X;
                    float y = filmstripViewLocation.Y;
                    SizeF size = skinHelper2.getPlacementRect("FilmstripView").Size;
                    GBPVRUiElement element = null;

                    if (this.itemUiCache.ContainsKey(hashString))
                    {
                        element = (GBPVRUiElement)itemUiCache[hashString];
                        // need to set the position...
                        RectangleF r = new RectangleF(x, y, size.Width, size.Height);
                        // Cached thumbnails are repositioned to the current x, since scrolling
                        // shifts which slot an entry occupies.
                        element.SetRect(r);

                        itemUiCacheAging.Remove(element);
                        itemUiCacheAging.Insert(0, element);
                    }
                    else
                    {
                        RectangleF r = new RectangleF(x, y, size.Width, size.Height);
                        Size eleSize = skinHelper2.getNamedImagePixelSize(imageName);

                        if (itemUiCacheAging.Count > VISIBLE_CACHE_MAXITEMS)
                        {
                            // recycle the old element
                            element = (GBPVRUiElement)itemUiCacheAging[itemUiCacheAging.Count - 1];
                            string oldHashString = (string)itemUiElementHashMap[element];
                            itemUiCache.Remove(oldHashString);
                            itemUiElementHashMap.Remove(element);
                            itemUiCacheAging.RemoveAt(itemUiCacheAging.Count - 1);

                            element.SetRect(r);

                            if (eleSize != element.image.Size)
                            {
                                Logger.Verbose("image size changed from cached image....recreating new cached image");
                                element.image = skinHelper2.getNamedImage(imageName, args);
                            }
                            else
                            {
                                Graphics itemGraphics = Graphics.FromImage(element.image);
                                itemGraphics.Clear(Color.Transparent);
                                itemGraphics.Dispose();

                                Logger.Verbose("Redrawing image....");
                                skinHelper2.getNamedImage(element.image, imageName, args);
                            }
                            element.forceRefresh = true;
                        }
                        else
                        {
                            Image itemImage = null;
                            Logger.Verbose("drawing image....");
                            itemImage = skinHelper2.getNamedImage(imageName, args);
                            element = new GBPVRUiElement(imageName, r, itemImage);
                        }
                        itemUiCache[hashString] = element;
                        itemUiCacheAging.Insert(0, element);
                        itemUiElementHashMap[element] = hashString;
                    }
                    element.alpha = 255;
                    renderList.Add(element);
                    // The thumbnail's rectangle maps to its flat index for mouse selection.
                    clickableRegions.Add(element.rect, renderIndex);

                    // Each thumbnail sits filmstripViewSpacing to the right of the previous one.
                    x += filmstripViewSpacing;
                    // Stops after the list's last entry.
                    if (renderIndex + 1 == totalItems)
                    {
                        break;
                    }
                }
            }
            return renderList;
        }
		                     
		/// <summary>
		/// Lays out twelve fixed button elements in 3 columns and 4 rows on the first call, then
		/// each render fills them with the current page: slots 0-8 show entries labelled 1-9, slot
		/// 10 shows the tenth labelled "0", and slots 9 and 11 are previous and next page ("*" and
		/// "#"). A slot is redrawn only when its argument values change, and the selected slot is
		/// covered by one shared highlighted element added last. It does not use the entry cache.
		/// </summary>
		public ArrayList GetRenderListForMMCView() {
            // The origin, offsets and twelve elements are created once; later calls only redraw
            // changed slots.
            if (!initialisedMMCView)
            {
                // Every button shares the size of the "MMCButtonNormal" image.
                System.Drawing.SizeF ns = skinHelper2.getNamedImageRelativeSize("MMCButtonNormal");
                buttonOrigin = skinHelper2.getPlacementPos("MMCButtonOrigin");
                XmlNode commaSepNodeXY = skinHelper2.getPlacementNode("MMCButtonOrigin");
                buttonXOffset = float.Parse(commaSepNodeXY.Attributes.GetNamedItem("offsetX").InnerText, NumberFormatInfo.InvariantInfo);
                buttonYOffset = float.Parse(commaSepNodeXY.Attributes.GetNamedItem("offsetY").InnerText, NumberFormatInfo.InvariantInfo);

                // inactive button setup
                inactiveButtonElements = new ArrayList();
                inactiveButtonHash = new ArrayList();
                // Slot i sits at row i/3 and column i%3, so slot 10 is row 3, column 1 (the middle
                // of the bottom row).
                for (int i = 0; i < 12; i++)
                {
                    int y = i / 3;
                    int x = i % 3;
                    Hashtable args = new Hashtable();
                    inactiveButtonElements.Add(new GBPVRUiElement("MMC Button" + i, new RectangleF(buttonOrigin.X + (float)x * buttonXOffset, buttonOrigin.Y + (float)y * buttonYOffset, ns.Width, ns.Height), skinHelper2.getNamedImage("MMCButtonNormal", args)));
                    inactiveButtonHash.Add("");
                }
                // Arrow and placeholder images are loaded from a shared core image folder relative
                // to the skin.
                mmcPrevInactiveImage = skinHelper2.loadImageFromFile(@"..\_CoreImages\menu_left_no.png");
                mmcPrevActiveImage = skinHelper2.loadImageFromFile(@"..\_CoreImages\menu_left_go.png");
                mmcNextInactiveImage = skinHelper2.loadImageFromFile(@"..\_CoreImages\menu_right_no.png");
                mmcNextActiveImage = skinHelper2.loadImageFromFile(@"..\_CoreImages\menu_right_go.png");
                emptyImage = skinHelper2.loadImageFromFile(@"..\_CoreImages\empty-icon.png");

                // selected button setup
                selectedButtonElement = new GBPVRUiElement("MMC Button Selected", new RectangleF(), skinHelper2.getNamedImage("MMCButtonSelected", new Hashtable()));

                initialisedMMCView = true;
            }
			// Slot numbers 0-11, not flat indexes, are stored for each region in this view.
			clickableRegions = new Hashtable();
			ArrayList renderList = new ArrayList();

			// This local shadows the visibleIndex field and walks the flat list from the page's
			// first entry.
			int renderIndex = 0;
			int visibleIndex = mmcViewVisibleIndex;
			// Every slot is processed on every render, including slots with no entry.
			foreach(GBPVRUiElement element in inactiveButtonElements) {
				object theObject = null;
				// Past the end of both lists the slot has no object and is drawn empty.
				if(visibleIndex < containerList.Count) {
					theObject = containerList[visibleIndex];
				} else
				if(visibleIndex-containerList.Count < itemList.Count) {
					theObject = itemList[visibleIndex - containerList.Count];
				}
				// Slot 0 is labelled "1", up to slot 8 labelled "9"; the next branches relabel the
				// last three slots.
				string numStr = Convert.ToString(renderIndex + 1);
				if(renderIndex == 9) {
					numStr = "*";
				} else if(renderIndex==11) {
					numStr = "#";
				} else if(renderIndex==10) {
					numStr = "0";
				}
				Hashtable args = null;
				// Page buttons and empty slots get a fresh table; real entries use their own
				// properties, so the "@buttonNumber" and other values written below are stored in
				// the entry itself.
				if(theObject == null || renderIndex==9 || renderIndex==11) {
					args = new Hashtable();
					// The previous page arrow is always drawn in its active form, since on the
					// first page MMCViewPageUp sends Escape to the owner instead of paging.
					if(renderIndex==9) {
						args["@previewImageDesc"] = "prev active";
						args["@previewImage"] = mmcPrevActiveImage;
						args["@thumbnail"] = mmcPrevActiveImage;
					}
					else if(renderIndex==11) {
						args["@previewImageDesc"] = "next inactive";
						args["@previewImage"] = mmcNextInactiveImage;
						args["@thumbnail"] = mmcNextInactiveImage;

						// The next arrow turns active only when entries exist beyond this page:
						// page 10 in a 25-entry list gives 20 < 25, so it is active.
						if((mmcViewVisibleIndex+10) < (containerList.Count+itemList.Count)) {
							args["@previewImageDesc"] = "next active";
							args["@previewImage"] = mmcNextActiveImage;
							args["@thumbnail"] = mmcNextActiveImage;
						}
					}
				} else if(theObject is Item) {
					// Entry properties are used directly, so the skin template sees the same data
					// the other views draw from.
					args = ((Item)theObject).properties;
				} else
				if(theObject is Container) {
					args = ((Container)theObject).properties;
				}
				
				// The button label is stored on every slot, entry or not.
				args["@buttonNumber"] = numStr;
				// Empty slots get a blank name so the template does not fail to find one.
				if(theObject == null) {
					args["@name"] = "";
				}
				if(renderIndex==9) {
					args["@name"] = "Previous Page";
				} else 
				if(renderIndex==11) {
					args["@name"] = "Next Page";
				}
                // A slot with only a thumbnail or only a preview image uses that one image for
                // both.
                if (!args.ContainsKey("@thumbnail") && args.ContainsKey("@previewImage"))
                {
                    args["@thumbnail"] = args["@previewImage"];
                }

                if (!args.ContainsKey("@previewImage") && args.ContainsKey("@thumbnail"))
                {
                    args["@previewImage"] = args["@thumbnail"];
                }

                // Slots with neither image fall back to the placeholder image for both.
                if (!args.ContainsKey("@previewImage"))
                {
                    args["@previewImage"] = emptyImage;
                }

                if (!args.ContainsKey("@thumbnail"))
                {
                    args["@thumbnail"] = emptyImage;
                }

                // The change key is the concatenation of the values' string forms, without their
                // keys.
                string hashString = "";
                foreach (object o in args.Values)
                {
                    hashString += o.ToString();
                }

                // An owner can force a slot to redraw by putting a FORCE_RERENDER entry in its
                // properties; the entry is removed once it has been used.
                bool forceRerender = false;
                if (args.ContainsKey("FORCE_RERENDER"))
                {
                    forceRerender = true;
                }


                // The slot's bitmap is cleared to transparent and the "MMCButtonNormal" template
                // is redrawn into it only when its data changed.
                if (((string)inactiveButtonHash[renderIndex] != hashString) || forceRerender)
                {
                    if (forceRerender)
                    {
                        args.Remove("FORCE_RERENDER");
                    }
                    // The element is fetched by slot number; it is the same object as the loop's
                    // element.
                    GBPVRUiElement button = (GBPVRUiElement)inactiveButtonElements[renderIndex];
                    Graphics itemGraphics = Graphics.FromImage(button.image);
                    itemGraphics.Clear(Color.Transparent);
                    itemGraphics.Dispose();

                    skinHelper2.getNamedImage(button.image, "MMCButtonNormal", args);
                    button.forceRefresh = true;
                    inactiveButtonHash[renderIndex] = hashString;
                }

                // The selected slot's plain element is left out of the list; the shared
                // highlighted element is moved onto its rectangle and redrawn only when its data
                // differs from the last selected draw.
                if (renderIndex == mmcViewScreenIndex)
                {
                    selectedButtonElement.SetRect(element.rect);
                    if (selectedButtonHash != hashString)
                    {
                        selectedButtonHash = hashString;
                        Graphics itemGraphics = Graphics.FromImage(selectedButtonElement.image);
                        itemGraphics.Clear(Color.Transparent);
                        itemGraphics.Dispose();

                        skinHelper2.getNamedImage(selectedButtonElement.image, "MMCButtonSelected", args);
                        selectedButtonElement.forceRefresh = true;
                    }
                    // The selected slot stays clickable through its own rectangle even though its
                    // plain element is not drawn.
                    clickableRegions.Add(element.rect, renderIndex);
                }
                else
                {
                    renderList.Add(element);
                    clickableRegions.Add(element.rect, renderIndex);
                }

                // After slot 8 the page index has reached the tenth entry; skipping the increment
                // after slots 9 and 11 makes slot 10 show the tenth entry, and slot 11 is a page
                // button, so each entry appears on at most one slot.
                renderIndex++;
                switch (renderIndex)
                {
                    case 9:
                    case 11:
                        continue;       // the previous and next page buttons don't show an item
                }
                // For page 0 this leaves slots 0-8 on entries 0-8 and slot 10 on entry 9.
                visibleIndex++;
            }
            // Added last so it comes after all the other buttons in the render list.
            renderList.Add(selectedButtonElement);
			return renderList;
		}

		/// <summary>
		/// Builds a cache key of the form "key:value~" for each property, then "::SELECTED" when
		/// focused, then "::" plus the view mode name. For example, a table holding only a=1,
		/// focused in details view, gives "a:1~::SELECTED::MODE_DETAILS".
		/// </summary>
		private string GetHashString(Hashtable args, bool selected) {
            string hashString = "";
            // Values are turned to text by string concatenation, so two values with the same text
            // give the same key.
            foreach (string key in args.Keys)
            {
                hashString = hashString + key + ":" + args[key] + "~";
            }
            if (selected)
            {
                hashString += "::SELECTED";
            }
            // Appending the view mode keeps one entry's elements from different views apart in the
            // shared cache.
            hashString += "::" + viewMode.ToString();
            return hashString;
        }

        /// <summary>
        /// Returns nothing while hidden, otherwise the current view's elements, plus the position
        /// text and scroll arrows outside button mode. Every returned element is forced fully
        /// opaque.
        /// </summary>
        public ArrayList GetRenderList()
        {
            Logger.Verbose("UiList.GetRenderList()");
            // Hidden lists return an empty list without rendering, so no clickable regions are
            // rebuilt.
            if (!visible)
            {
                return new ArrayList();
            }

            ArrayList renderList = null;
            switch (viewMode)
            {
                case ViewMode.MODE_LIST:
                    renderList = GetRenderListForListView();
                    break;

                case ViewMode.MODE_DETAILS:
                    renderList = GetRenderListForDetailsView();
                    break;

                case ViewMode.MODE_ICON:
                    renderList = GetRenderListForIconView();
                    break;

                case ViewMode.MODE_FILMSTRIP:
                    renderList = GetRenderListForFilmstripView();
                    break;

                case ViewMode.MODE_MMC_BUTTONS:
                    renderList = GetRenderListForMMCView();
                    break;
            }
            // Only a view mode outside the five handled cases leaves the list null, and then the
            // list view is used.
            if (renderList == null)
            {
                renderList = GetRenderListForListView();
            }


            // Button mode shows no position text and no scroll arrows.
            if (viewMode != ViewMode.MODE_MMC_BUTTONS)
            {
                // The selection is shown one-based: selection 4 of 12 entries gives "5/12".
                string itemPos = Convert.ToString(selectedIndex + 1) + "/" + (itemList.Count + containerList.Count);
                if (itemPosElement != null)
                {
                    // The position element is cleared and redrawn only when its text changes, so
                    // steady frames reuse the same pixels.
                    if (lastItemPosHash != itemPos)
                    {
                        Graphics itemGraphics = Graphics.FromImage(itemPosElement.image);
                        itemGraphics.Clear(Color.Transparent);
                        itemGraphics.Dispose();
                        lastItemPosHash = itemPos;
                        Hashtable args = new Hashtable();
                        args["@positionText"] = itemPos;
                        skinHelper2.getNamedImage(itemPosElement.image, "ListPositionInfo", args);
                        itemPosElement.forceRefresh = true;
                    }
                    renderList.Add(itemPosElement);
                }
                if (scrollUpElement != null)
                {
                    renderList.Add(scrollUpElement);
                }
                if (scrollDownElement != null)
                {
                    renderList.Add(scrollDownElement);
                }
            }

            // Forces every returned element, including the background and arrows, to full opacity.
            foreach (GBPVRUiElement element in renderList)
            {
                element.alpha = 255;
            }

            return renderList;
        }

        #region Key Handling
        /// <summary>
        /// Moves the selection up by a whole page of rows, stopping at 0; with 8 rows, selection 3
        /// becomes 0. The window follows on the next render.
        /// </summary>
        private void ListViewPageUp()
		{
			selectedIndex -= listViewRows;
			if(selectedIndex < 0) {
				selectedIndex = 0;
			}
		}
		
		/// <summary>
		/// Moves the selection down by a whole page, stopping at the last entry: with 8 rows and 12
		/// entries, selection 6 becomes 11.
		/// </summary>
		private void ListViewPageDown()
		{
			selectedIndex += listViewRows;
			if(selectedIndex > (containerList.Count + itemList.Count) - 1) {
				selectedIndex = (containerList.Count + itemList.Count) - 1;
			}
		}
				
		/// <summary>
		/// Tries the key helper's named commands first, then falls back to raw keys. It returns
		/// false for keys it does not use so OnKeyDown can still handle Return.
		/// </summary>
		public bool OnKeyDownListView(KeyEventArgs e)
		{
            bool handled = false;

            // Without a key helper only the raw key mapping below applies.
            if (keyHelper != null)
            {
                string receiverKey = keyHelper.KeyMapping(e);

                if (receiverKey != null)
                {
                    switch (receiverKey)
                    {
                        case "LIBRARY_PAGE_UP":
                            ListViewPageUp();
                            handled = true;
                            break;
                        case "LIBRARY_PAGE_DOWN":
                            ListViewPageDown();
                            handled = true;
                            break;
                    }

                }
            }

            // Assumed handled until the default case or a disabled skip key says otherwise.
            if (!handled)
            {
                handled = true;
                switch (e.KeyCode)
                {
                    case Keys.Up:
                        {
                            // Up stops at the first entry instead of wrapping.
                            if (selectedIndex > (0))
                            {
                                selectedIndex--;
                            }
                        }
                        break;

                    case Keys.Down:
                        {
                            // Down moves only when a next entry exists: with 5 entries, selection
                            // 3 moves to 4, but selection 4 stays.
                            if (selectedIndex <= (containerList.Count + itemList.Count) - 2)
                            {
                                selectedIndex++;
                            }
                        }
                        break;

                    case Keys.Left:
                        {
                            // Ctrl+Left pages up, or reports unhandled when skip paging is turned
                            // off.
                            if (e.Control)
                            {
                                if (useSkipKeysForPageUpDown)
                                    ListViewPageUp();
                                else
                                    handled = false;
                            }
                            else
                            {
                                // Plain Left hands focus back to the owner and still counts as
                                // handled, even in mmcMode where no callback is made.
                                if (!mmcMode)
                                {
                                    callback.ExitLeft();
                                }
                            }
                        }
                        break;

                    case Keys.Right:
                        {
                            if (e.Control)
                            {
                                if (useSkipKeysForPageUpDown)
                                    ListViewPageDown();
                                else
                                    handled = false;
                            }
                        }
                        break;

                    // The Page Up and Page Down keys page the same way as the mapped commands.
                    case Keys.Prior: // page-up
                        ListViewPageUp();
                        break;

                    case Keys.Next: // page-down
                        ListViewPageDown();
                        break;

                    // Unlisted keys report false so OnKeyDown can try them.
                    default:
                        handled = false;
                        break;
                }
            }
			return handled;
		}

        /// <summary>
        /// Moves up by one row fewer than the page height, so the previous top row stays in view;
        /// with 8 rows, selection 10 becomes 3.
        /// </summary>
        private void DetailsViewPageUp()
        {
            selectedIndex -= detailsViewRows - 1;
            if (selectedIndex < 0)
            {
                selectedIndex = 0;
            }
        }

        /// <summary>
        /// Moves down by one row fewer than the page height, clamped to the last entry; with 8 rows
        /// and 20 entries, selection 15 becomes 19.
        /// </summary>
        private void DetailsViewPageDown()
        {
            selectedIndex += detailsViewRows - 1;
            if (selectedIndex > (containerList.Count + itemList.Count) - 1)
            {
                selectedIndex = (containerList.Count + itemList.Count) - 1;
            }
        }

        /// <summary>
        /// Reverses only the items; folders keep their order and stay in front. The selection index
        /// is not changed, so it now points at a different item: with no folders, items A, B, C and
        /// A selected, index 0 becomes C.
        /// </summary>
        public void ToggleListOrder()
        {
            ArrayList invArr = new ArrayList();
            for (int i = itemList.Count - 1; i >= 0; i--)
            {
                invArr.Add(itemList[i]);
            }
            itemList = invArr;
        }

        /// <summary>
        /// Handles the same keys as the list view, plus Ctrl+R to reverse the items and Ctrl+G or
        /// Ctrl+B to page. Pages are one row shorter than in the list view.
        /// </summary>
        public bool OnKeyDownDetailsView(KeyEventArgs e)
        {
            bool handled = false;

            if (keyHelper != null)
            {
                string receiverKey = keyHelper.KeyMapping(e);

                if (receiverKey != null)
                {
                    switch (receiverKey)
                    {
                        case "LIBRARY_PAGE_UP":
                            DetailsViewPageUp();
                            handled = true;
                            break;
                        case "LIBRARY_PAGE_DOWN":
                            DetailsViewPageDown();
                            handled = true;
                            break;
                    }

                }
            }

            if (!handled)
            {
                handled = true;
                switch (e.KeyCode)
                {
                    case Keys.Up:
                        {
                            if (selectedIndex > (0))
                            {
                                selectedIndex--;
                            }
                        }
                        break;

                    case Keys.Down:
                        {
                            if (selectedIndex <= (containerList.Count + itemList.Count) - 2)
                            {
                                selectedIndex++;
                            }
                        }
                        break;

                    case Keys.Prior: // page-up
                        DetailsViewPageUp();
                        break;

                    case Keys.Next: // page-down
                        DetailsViewPageDown();
                        break;


                    // R, G and B without Ctrl do nothing but still count as handled.
                    case Keys.R: // Reverse a list to order descending
                        if (e.Control)
                        {
                            ToggleListOrder();
                        }
                        break;

                    // Ctrl+G and Ctrl+B page up and down.
                    case Keys.G: // GreenButton
                        if (e.Control)
                        {
                            DetailsViewPageUp();
                        }
                        break;

                    case Keys.B: // BlueButton
                        if (e.Control)
                        {
                            DetailsViewPageDown();
                        }
                        break;

                    // Plain Right does nothing here but still counts as handled; Ctrl+Right pages
                    // down unless skip paging is off.
                    case Keys.Right: // SkipFwd
                        {
                            if (e.Control)
                            {
                                if (useSkipKeysForPageUpDown)

                                    DetailsViewPageDown();
                                else
                                    handled = false;
                            }
                            break;

                        }
                    case Keys.Left: // SkipBack
                        {
                            if (e.Control)
                            {
                                if (useSkipKeysForPageUpDown)
                                    DetailsViewPageUp();
                                else
                                    handled = false;
                            }
                            else
                            {
                                if (!mmcMode)
                                {
                                    callback.ExitLeft();
                                }
                            }
                            break;
                        }

                    default:
                        handled = false;
                        break;
                }
            }
            return handled;
        }
        /// <summary>
        /// Moves the selection up by as many rows as the grid shows, stopping in the first row,
        /// then starts the window at the selection's row. With 4 columns and 3 rows, selection 14
        /// goes 10, 6, 2, and the window becomes 0.
        /// </summary>
        private void IconViewPageUp()
        {
            for (int i = 0; i < iconViewRows; i++)
            {
                if (selectedIndex >= iconViewColumns)
                {
                    selectedIndex -= iconViewColumns;
                }
            }
            iconViewVisibleIndex = (selectedIndex / iconViewColumns) * iconViewColumns;
        }

        /// <summary>
        /// Moves down by as many rows as the grid shows while a full row below exists, then sets
        /// the window so the selection's row is the bottom row. With 30 entries, 4 columns and 3
        /// rows, selection 1 goes 5, 9, 13; row start 12 minus 8 gives window 4, which shows 4-15.
        /// </summary>
        private void IconViewPageDown()
        {
            for (int i = 0; i < iconViewRows; i++)
            {
                if (selectedIndex < (containerList.Count + itemList.Count - iconViewColumns))
                {
                    selectedIndex += iconViewColumns;
                }
            }

            // Backs the window up two rows from the selection's row when the grid has 3 rows,
            // clamped at 0 for selections near the top.
            iconViewVisibleIndex = (selectedIndex / iconViewColumns) * iconViewColumns;
            iconViewVisibleIndex -= iconViewColumns * (iconViewRows - 1);
            if (iconViewVisibleIndex < 0)
            {
                iconViewVisibleIndex = 0;
            }
        }

        /// <summary>
        /// Moves within a grid: Up and Down by a whole row, Left and Right by one cell inside the
        /// row, and pages by whole grids. Left from the first column, or Home, leaves the list; the
        /// window is kept in step so the selection stays visible.
        /// </summary>
        public bool OnKeyDownIconView(KeyEventArgs e) {
			int maxItems = containerList.Count+itemList.Count;

            bool handled = false;

            if (keyHelper != null)
            {
                string receiverKey = keyHelper.KeyMapping(e);

                if (receiverKey != null)
                {
                    switch (receiverKey)
                    {
                        case "LIBRARY_PAGE_UP":
                            IconViewPageUp();
                            handled = true;
                            break;
                        case "LIBRARY_PAGE_DOWN":
                            IconViewPageDown();
                            handled = true;
                            break;
                    }

                }
            }

            if (!handled)
            {
                handled = true;
                switch (e.KeyCode)
                {
                    case Keys.Up: // UP
                        {
                            // Up moves only from the second row onward: with 4 columns, selection
                            // 3 stays, selection 6 becomes 2.
                            if (selectedIndex + 1 > iconViewColumns)
                            {
                                selectedIndex -= iconViewColumns;
                            }
                            // If the selection leaves the top of the window, the window scrolls up
                            // one row.
                            if (selectedIndex < iconViewVisibleIndex)
                            {
                                iconViewVisibleIndex -= iconViewColumns;
                            }
                        }
                        break;

                    case Keys.Down: // DOWN
                        {
                            // Down moves only if an entry a full row below exists: with 10 entries
                            // and 4 columns, selection 5 becomes 9, but selection 6 stays.
                            if (selectedIndex < (maxItems - iconViewColumns))
                            {
                                selectedIndex += iconViewColumns;
                            }
                            // If the selection passes the bottom row, the window scrolls down one
                            // row.
                            if (selectedIndex >= (iconViewVisibleIndex + (iconViewRows * iconViewColumns)))
                            {
                                iconViewVisibleIndex += iconViewColumns;
                            }
                        }
                        break;

                    case Keys.Prior: // page-up
                        IconViewPageUp();
                        break;

                    case Keys.Next: // page-down
                        IconViewPageDown();
                        break;

                    case Keys.R: // Reverse a list to order descending
                        if (e.Control)
                        {
                            ToggleListOrder();
                        }
                        break;

                    // Home leaves the list to the left in this view, except in mmcMode.
                    case Keys.Home:
                        if (!mmcMode)
                        {
                            callback.ExitLeft();
                        }
                        break;

                    case Keys.Right: // SkipFwd
                        {
                            if (e.Control)
                            {
                                if (useSkipKeysForPageUpDown)
                                {
                                    IconViewPageDown();
                                }
                                else
                                    handled = false;
                            }
                            else
                            {
                                // Right moves within the row only, and not past the last entry:
                                // with 4 columns, selection 3 (end of row 0) stays.
                                if (((selectedIndex % iconViewColumns) < (iconViewColumns - 1)) && (selectedIndex < (maxItems - 1)))
                                {
                                    selectedIndex++;
                                }
                            }

                        }
                        break;

                    case Keys.Left: // SkipBack
                        {
                            if (e.Control)
                            {
                                if (useSkipKeysForPageUpDown)
                                {
                                    IconViewPageUp();
                                }
                                else
                                    handled = false;
                            }
                            else
                            {
                                // Left from the first column leaves the list instead of wrapping
                                // to the previous row.
                                if ((selectedIndex % iconViewColumns) == 0)
                                {
                                    if (!mmcMode)
                                    {
                                        callback.ExitLeft();
                                    }
                                }
                                else if (selectedIndex > 0)
                                {
                                    selectedIndex--;
                                }
                            }
                        }
                        break;

                    default:
                        handled = false;
                        break;
                }
            }
			return handled;
		}

        /// <summary>
        /// On the first page there is nothing before it, so an owner of type BaseButtonListUiTask
        /// is sent Escape instead; otherwise it steps back one page of 10. The button slot is left
        /// as it was.
        /// </summary>
        private void MMCViewPageUp()
        {
            if (mmcViewVisibleIndex == 0)
            {
                // Escape goes straight to the owner's own key handler, not back through this list.
                if (callback is BaseButtonListUiTask)
                {
                    ((BaseButtonListUiTask)callback).OnKeyDown(new KeyEventArgs(Keys.Escape));
                }
                return;
            }
            else if (mmcViewVisibleIndex > 0)
            {
                mmcViewVisibleIndex -= 10;
            }
            if (mmcViewVisibleIndex < 0)
            {
                mmcViewVisibleIndex = 0;
            }
        }

        /// <summary>
        /// Advances only when the next page would have at least one entry: with 25 entries, page 20
        /// stays, page 10 moves to 20.
        /// </summary>
        private void MMCViewPageDown()
        {
            if ((mmcViewVisibleIndex + 10) < (itemList.Count + containerList.Count))
            {
                mmcViewVisibleIndex += 10;
            }
        }


        /// <summary>
        /// Maps number keys straight to button slots, moves the slot around the 3 by 4 grid with
        /// the arrows, and pages with Page Up and Down or Ctrl+Left and Ctrl+Right. Enter on a page
        /// button pages; on another slot it activates that slot's entry. Home returns to the main
        /// menu.
        /// </summary>
        public bool OnKeyDownMMCView(KeyEventArgs e)
		{
			int maxContainers = containerList.Count;
			int maxItems = itemList.Count;

            bool handled = false;

            // Row and column come from the slot before any move; slot 7 is row 2, column 1.
            int index = mmcViewScreenIndex;
            int row = index / 3;
            int column = index % 3;

            if (keyHelper != null)
            {
                string receiverKey = keyHelper.KeyMapping(e);
                
                if (receiverKey != null)
                {
                    switch (receiverKey)
                    {
                        case "LIBRARY_PAGE_UP":
                            MMCViewPageUp();
                            handled = true;
                            break;
                        case "LIBRARY_PAGE_DOWN":
                            MMCViewPageDown();
                            handled = true;
                            break;
                    }

                }
            }

            if (!handled)
            {
                handled = true;
                switch (e.KeyCode)
                {
                    case Keys.Home:
                        PluginHelperFactory.getPluginHelper().ReturnToMainMenu();
                        break;

                    case Keys.D0: // 0
                    case Keys.D1: // 1
                    case Keys.D2: // 2
                    case Keys.D3: // 3
                    case Keys.D4: // 4
                    case Keys.D5: // 5
                    case Keys.D6: // 6
                    case Keys.D7: // 7
                    case Keys.D8: // 8
                    case Keys.D9: // 9

                        // Digit keys map to slots one below their number: "1" is slot 0 and "9" is
                        // slot 8. "0" gives -1, and the line below adds 11 to make slot 10.
                        int buttonIndex = e.KeyValue - (int)Keys.D0 - 1;
                        if (e.KeyCode == Keys.D0)
                        {
                            buttonIndex += 11;
                        }
                        // The slot changes even if it holds no entry, so the highlight moves to an
                        // empty button.
                        mmcViewScreenIndex = buttonIndex;
                        index = mmcViewVisibleIndex + mmcViewScreenIndex;
                        if (mmcViewScreenIndex == 10)
                        {
                            index = mmcViewVisibleIndex + 9;
                        }
                        // Slot 10 shows the page's tenth entry, and past the end of the list
                        // nothing is activated.
                        object scur = null;
                        if (index < containerList.Count)
                        {
                            scur = containerList[index];
                        }
                        else if (index - containerList.Count < itemList.Count)
                        {
                            scur = itemList[index - containerList.Count];
                        }
                        if (scur != null)
                        {
                            selectedObject = scur;
                            callback.ActivateItem(scur);
                        }
                        break;
                    case Keys.Up: // MoveUp
                        {
                            // Up leaves the top row unchanged, so the slot never goes below 0.
                            if (row > 0)
                            {
                                mmcViewScreenIndex -= 3;
                            }
                        }
                        break;

                    case Keys.Down: // MoveDwn
                        {
                            // Down works from rows 0-2 only, keeping the slot at 11 or less: slot
                            // 8 becomes 11 (next page).
                            if (row < 3)
                            {
                                mmcViewScreenIndex += 3;
                            }
                        }
                        break;

                    case Keys.Next: // page-down
                        MMCViewPageDown();
                        break;

                    case Keys.Prior: // page-up
                        MMCViewPageUp();
                        break;

                    case Keys.Right: // SkipFwd
                        {
                            if (e.Control)
                            {
                                // Ctrl+Right and Ctrl+Left page here even when skip paging is
                                // turned off.
                                MMCViewPageDown();
                            }
                            else if (column < 2)
                            {
                                mmcViewScreenIndex++;
                            }
                        }
                        break;

                    case Keys.Left: // SkipBack
                        {
                            if (e.Control)
                            {
                                MMCViewPageUp();
                            }
                            else if (column > 0)
                            {
                                mmcViewScreenIndex--;
                            }
                        }
                        break;

                    // Keys.Enter and Keys.Return are the same value, so Return is handled here in
                    // button mode and OnKeyDown's Return fallback does not run.
                    case Keys.Enter: // MMC Start button short press
                        {
                            if (mmcViewScreenIndex == 9)
                            {
                                MMCViewPageUp();
                            }
                            else if (mmcViewScreenIndex == 11)
                            {
                                MMCViewPageDown();
                            }
                            else
                            {
                                // Maps the slot to a flat index the same way as the digit keys,
                                // then activates that entry if it exists.
                                index = mmcViewVisibleIndex + mmcViewScreenIndex;
                                if (mmcViewScreenIndex == 10)
                                {
                                    index = mmcViewVisibleIndex + 9;
                                }
                                object cur = null;
                                if (index < containerList.Count)
                                {
                                    cur = containerList[index];
                                }
                                else if (index - containerList.Count < itemList.Count)
                                {
                                    cur = itemList[index - containerList.Count];
                                }
                                if (cur != null)
                                {
                                    selectedObject = cur;
                                    callback.ActivateItem(cur);
                                }
                            }
                        }
                        break;

                    default:
                        handled = false;
                        break;
                }
            }
			return handled;
		}

        #region Filmstrip View
        /// <summary>
        /// Left and Right move by one entry, and Up, or Left from the first entry, leaves the list.
        /// This view does not consult the key helper's mapped commands. The strip's window catches
        /// up with the selection on the next render.
        /// </summary>
        public bool OnKeyDownFilmstripView(KeyEventArgs e)
        {
            // Assumed handled; only the default case reports false.
            bool handled = true;

            switch (e.KeyCode)
            {
                // Up always leaves the list, except in mmcMode.
                case Keys.Up: // Movetop
                    if (!mmcMode)
                    {
                        callback.ExitLeft();
                    }
                    break;

                case Keys.Left: // MoveLeft
                    // Left stops at the first entry, and pressing it there leaves the list.
                    if (selectedIndex > 0)
                    {
                        selectedIndex--;
                    } else
                    {
                        if (!mmcMode)
                        {
                            callback.ExitLeft();
                        }
                    }
                    break;

                case Keys.Right: // MoveRight
                    if (selectedIndex < (containerList.Count + itemList.Count) - 1)
                    {
                        selectedIndex++;
                    }
                    break;

                default:
                    handled = false;
                    break;
            }
            return handled;
        }
        #endregion

        /// <summary>
        /// Lets the current view's handler run first. If that handler returns false, Return
        /// activates the selected entry. Any other unhandled key returns false so the caller can
        /// act on it.
        /// </summary>
        public bool OnKeyDown(KeyEventArgs e)
        {
            Logger.Verbose("OnKeyDown");
            bool handled = false;
            switch (viewMode)
            {
                case ViewMode.MODE_LIST:
                    handled = OnKeyDownListView(e);
                    break;

                case ViewMode.MODE_DETAILS:
                    handled = OnKeyDownDetailsView(e);
                    break;

                case ViewMode.MODE_ICON:
                    handled = OnKeyDownIconView(e);
                    break;

                case ViewMode.MODE_FILMSTRIP:
                    handled = OnKeyDownFilmstripView(e);
                    break;

               case ViewMode.MODE_MMC_BUTTONS:
                    handled = OnKeyDownMMCView(e);
                    break;
            }
            // Reached for Return in every view except the button view, where Enter is already
            // handled.
            if (!handled)
            {
                handled = true;
                switch (e.KeyCode)
                {
                    // The bounds check keeps an empty list, or a selection left out of range, from
                    // activating anything.
                    case Keys.Return:
                        if ((selectedIndex >= 0) && (selectedIndex < (containerList.Count + itemList.Count)))
                        {
                            if (selectedIndex < containerList.Count)
                            {
                                selectedObject = containerList[selectedIndex];
                            }
                            else
                            {
                                selectedObject = itemList[selectedIndex - containerList.Count];
                            }
                            callback.ActivateItem(selectedObject);
                        }
                        break;

                    default:
                        handled = false;
                        break;
                }
            }
            return handled;
        }
        #endregion

        #region Mouse Handling
        /// <summary>
        /// In button mode a hit selects that slot and either pages (slots 9 and 11) or activates
        /// its entry at once. In other views a hit on an entry only selects it, and hits on the
        /// scroll arrows act as Page Down or Page Up. Edges count as inside, and it returns false
        /// when nothing was hit.
        /// </summary>
        public bool OnUiClick(PointF location)
        {
            Logger.Verbose("OnUiClick " + location.X + "," + location.Y);
            // Button mode activates on a single click, unlike the other views where activation
            // needs a double click.
            if (viewMode == ViewMode.MODE_MMC_BUTTONS)
            {
                foreach (RectangleF r in clickableRegions.Keys)
                {
                    // Rectangles include their right and bottom edges, so a point on a shared edge
                    // matches whichever rectangle the table yields first.
                    if (location.X >= r.X &&
                       location.X <= r.X + r.Width &&
                       location.Y >= r.Y &&
                       location.Y <= r.Y + r.Height)
                    {
                        mmcViewScreenIndex = (int)clickableRegions[r];
                        if (mmcViewScreenIndex == 9)
                        {
                            MMCViewPageUp();
                        }
                        else if (mmcViewScreenIndex == 11)
                        {
                            MMCViewPageDown();
                        }
                        else
                        {
                            int index = mmcViewVisibleIndex + mmcViewScreenIndex;
                            if (mmcViewScreenIndex == 10)
                            {
                                index = mmcViewVisibleIndex + 9;
                            }
                            object o = null;
                            if (index < containerList.Count)
                            {
                                o = containerList[index];
                            }
                            else if (index - containerList.Count < itemList.Count)
                            {
                                o = itemList[index - containerList.Count];
                            }
                            if (o != null)
                            {
                                selectedObject = o;
                                callback.ActivateItem(o);
                            }
                        }
                        return true;
                    }
                }
            }
            // Skipped before the first render, when no regions have been recorded.
            if (clickableRegions != null)
            {
                foreach (RectangleF r in clickableRegions.Keys)
                {
                    if (location.X >= r.X &&
                       location.X <= r.X + r.Width &&
                       location.Y >= r.Y &&
                       location.Y <= r.Y + r.Height)
                    {
                        // A single click just moves the selection; the next render shows the new
                        // focus.
                        selectedIndex = (int)clickableRegions[r];
                        return true;
                    }
                }
            }
            // Arrow clicks are replayed through OnKeyDown, so they page exactly as the current
            // view's Page Down and Page Up keys do.
            if (scrollDownElement != null)
            {
                RectangleF r = scrollDownElement.rect;
                if (location.X >= r.X &&
                   location.X <= r.X + r.Width &&
                   location.Y >= r.Y &&
                   location.Y <= r.Y + r.Height)
                {
                    OnKeyDown(new KeyEventArgs(Keys.Next));
                    return true;
                }
            }

            if (scrollUpElement != null)
            {
                RectangleF r = scrollUpElement.rect;
                if (location.X >= r.X &&
                   location.X <= r.X + r.Width &&
                   location.Y >= r.Y &&
                   location.Y <= r.Y + r.Height)
                {
                    OnKeyDown(new KeyEventArgs(Keys.Prior));
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// A double click on any recorded region activates the current selection, which the first
        /// click of the pair already set through OnUiClick. In button mode it uses the shared
        /// selection index, not the button slot.
        /// </summary>
        public bool OnUiDoubleClick(PointF location)
        {
            Logger.Verbose("OnUiDoubleClick " + location.X + "," + location.Y);
            if (clickableRegions == null)
            {
                return false;
            }
            foreach (RectangleF r in clickableRegions.Keys)
            {
                if (location.X >= r.X &&
                   location.X <= r.X + r.Width &&
                   location.Y >= r.Y &&
                   location.Y <= r.Y + r.Height)
                {
                    // Activation happens only when the selection falls inside the list, and only
                    // if a callback is present.
                    if ((selectedIndex >= 0) && (selectedIndex < (containerList.Count + itemList.Count)))
                    {
                        if (selectedIndex < containerList.Count)
                        {
                            selectedObject = containerList[selectedIndex];
                        }
                        else
                        {
                            selectedObject = itemList[selectedIndex - containerList.Count];
                        }
                        if (callback != null)
                        {
                            callback.ActivateItem(selectedObject);
                        }
                    }
                    return true;
                }
            }
            return false;
        }
        #endregion

        #region RenderingCallback
        /// <summary>
        /// Releases the skin helper's resources, then gathers every element this list created
        /// (cached entries, background, messages, position text, arrows and buttons) and hands them
        /// to the plugin helper to release.
        /// </summary>
        public void Dispose()
        {
            // The skin helper's own resources are released first, before the elements built from
            // it.
            skinHelper2.DisposeResources();
            ArrayList resources = new ArrayList();
            foreach (GBPVRUiElement element in itemUiCache.Values)
            {
                resources.Add(element);
            }
            if (backgroundUiElement != null)
            {
                resources.Add(backgroundUiElement);
            }
            if (noItemsElement != null)
            {
                resources.Add(noItemsElement);
            }
            if (uiElement != null)
            {
                resources.Add(uiElement);
            }
            if (itemPosElement != null)
            {
                resources.Add(itemPosElement);
            }
            if (scrollUpElement != null)
            {
                resources.Add(scrollUpElement);
            }
            if (scrollDownElement != null)
            {
                resources.Add(scrollDownElement);
            }
            if (inactiveButtonElements != null)
            {
                foreach (GBPVRUiElement element in inactiveButtonElements)
                {
                    resources.Add(element);
                }
                if (selectedButtonElement != null)
                {
                    resources.Add(selectedButtonElement);
                }
            }
            // Ownership of the collected elements passes to the plugin helper, which is what frees
            // them.
            PluginHelperFactory.getPluginHelper().DisposeResources(resources);
        }

        #endregion
    }
}
