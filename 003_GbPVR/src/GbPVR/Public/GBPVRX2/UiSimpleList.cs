/*
 * Presents a scrolling, skinned list of containers and items and turns the visible rows into
 * cached UI elements. Keys and mouse clicks are mapped onto a selection. Containers and items are
 * held in separate lists, but selectedIndex and the scroll position index one combined sequence
 * with all containers first. GetRenderList reads the row layout from the skin placement on first
 * use, keeps the selection on screen, and records each drawn row's rectangle so that later clicks
 * can be resolved. Activations and horizontal exits are reported through the CommandCallback
 * supplied at construction.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Collections;

using System.Xml;

using GBPVR.Public;

namespace GBPVRX2.UiSupport
{
    public class UiSimpleList
    {
        /// <summary>
        /// Recycling of rendered rows starts only when the aging list holds more than this many
        /// entries, so the cache peaks at 41 elements.
        /// </summary>
        private const int VISIBLE_CACHE_MAXITEMS = 40;  

        /// <summary>
        /// Row payload. Its properties are handed to the skin when its row is drawn, and
        /// GetRenderList adds OBJECT_TYPE and OBJECT_IMAGE entries to them.
        /// </summary>
        public class Item
        {
            public Hashtable properties = new Hashtable();

            public void AddProperty(string name, object value)
            {
                this.properties[name] = value;
            }

        }
        /// <summary>
        /// Same shape as Item, but setItemList places every container ahead of all items.
        /// </summary>
        public class Container
        {
            public Hashtable properties = new Hashtable();

            public void AddProperty(string name, object value)
            {
                this.properties[name] = value;
            }
        }

        /// <summary>
        /// Implemented by the owner. Enter and double click report the chosen Item or Container;
        /// plain Left and Right report leaving the list.
        /// </summary>
        public interface CommandCallback
        {
            void ActivateItem(object o);
            void ExitLeft();
            void ExitRight();
        }


        ArrayList itemList = new ArrayList();
        ArrayList containerList = new ArrayList();
        /// <summary>
        /// Maps the rectangle of each row from the last GetRenderList to that row's combined index.
        /// It is null until the first render.
        /// </summary>
        Hashtable clickableRegions;
        String lastItemPosHash  = "";
        bool initialised;
        String namePrefix;

        /// <summary>
        /// Rendered rows keyed by GetHashString, so a row whose properties and selection state
        /// repeat reuses its element without being redrawn.
        /// </summary>
        Hashtable itemUiCache = new Hashtable();
        /// <summary>
        /// The most recently used element is first. The last entry is the one recycled when the
        /// cache is full.
        /// </summary>
        ArrayList itemUiCacheAging = new ArrayList();
        /// <summary>
        /// Maps each element back to its cache key, so the old key can be dropped when the element
        /// is recycled.
        /// </summary>
        Hashtable itemUiElementHashMap = new Hashtable();

        /// <summary>
        /// Set once the placement has been read from the skin. detailsViewRows stays 0 until then.
        /// </summary>
        bool initialisedDetailsView;
        /// <summary>
        /// Combined index of the top visible row.
        /// </summary>
        int detailsViewVisibleIndex;
        PointF detailsViewLocation;
        float  detailsViewSpacing;
        int detailsViewRows;

        object selectedObject;
        int selectedIndex;
        public RectangleF position;
        bool active;
        bool visible = true;
        CommandCallback callback;
        public GBPVRUiElement backgroundUiElement;
        public GBPVRUiElement uiElement;
        public GBPVRUiElement itemPosElement;

        /// <summary>
        /// This is static, so DisableSkipForPageUpDown turns off Ctrl+Left/Right paging for every
        /// list in the process.
        /// </summary>
        private static bool useSkipKeysForPageUpDown=true;
        private KeyCommandHelper keyHelper;
        XmlDocument skinDocument;
        SkinHelper2 skinHelper2;

        /// <summary>
        /// A background element is built only when the skin defines a non-empty composite named
        /// prefix + "ListBackground". Otherwise backgroundUiElement stays null and no background is
        /// rendered.
        /// </summary>
        public UiSimpleList(SkinHelper2 skinHelper2, string namePrefix, RectangleF position, CommandCallback callback, KeyCommandHelper keyHelper)
        {
            this.namePrefix = namePrefix;
            this.position = position;
            this.callback = callback;
            this.skinHelper2 = skinHelper2;

            this.keyHelper = keyHelper;
            skinDocument = skinHelper2.getBackingDocument();

            if (skinHelper2.checkCompositeImageDefined(namePrefix + "ListBackground") && !skinHelper2.isNamedImageEmpty(namePrefix + "ListBackground"))
            {
                Image backgroundImage = skinHelper2.getNamedImage(namePrefix + "ListBackground", new Hashtable());

                backgroundUiElement = new GBPVRUiElement(namePrefix + " list background", position, backgroundImage);
            }
        }

        public static void DisableSkipForPageUpDown()
        {
            useSkipKeysForPageUpDown = false;
        }

        public void setVisible(bool visible)
        {
            this.visible = visible;
        }
        public bool isVisible()
        {
            return visible;
        }

        public void Activate()
        {
            active = true;
        }
        public void Deactivate()
        {
            active = false;
        }

        public bool isActive()
        {
            return active;
        }

        public int getVisibleIndex()
        {
            return detailsViewVisibleIndex;
        }

        public void setVisibleIndex(int visibleIndex)
        {
            detailsViewVisibleIndex = visibleIndex;
        }

        public int getSelectedItemIndex()
        {
            return selectedIndex;
        }
        /// <summary>
        /// Containers occupy combined indices 0 to containerList.Count - 1, and items follow.
        /// Example: with 3 containers, selectedIndex 5 returns itemList[2].
        /// </summary>
        public Object getSelectedItem()
        {
            if (containerList.Count == 0 && itemList.Count == 0) return null;
            object o = null;
            if (selectedIndex < containerList.Count)
            {
                o = containerList[selectedIndex];
            }
            else
            {
                o = itemList[selectedIndex - containerList.Count];
            }
            return o;
        }

        /// <summary>
        /// Returns a new list in combined order, so changes to it do not affect the list's own
        /// contents.
        /// </summary>
        public ArrayList getItemList()
        {
            ArrayList combinedList = new ArrayList();
            combinedList.AddRange(containerList);
            combinedList.AddRange(itemList);
            return combinedList;
        }
        /// <summary>
        /// Objects that are neither Item nor Container are dropped, and containers move ahead of
        /// items whatever the input order. Selection and scroll reset to the top. The row cache is
        /// kept, because its keys depend only on properties.
        /// </summary>
        public void setItemList(ArrayList itemList)
        {
            this.selectedIndex = 0;
            this.containerList = new ArrayList();
            this.itemList = new ArrayList();

            foreach (object o in itemList)
            {
                if (o is Item)
                {
                    this.itemList.Add(o);
                }
                else if (o is Container)
                {
                    this.containerList.Add(o);
                }
            }
            this.selectedIndex = 0;
            this.detailsViewVisibleIndex = 0;
        }

        /// <summary>
        /// Builds the cache key from every property as key:value~, followed by ::SELECTED for the
        /// selected row. Because OBJECT_IMAGE holds the normal, selected or inactive-selected image
        /// name, an active selection and an inactive one get different keys.
        /// </summary>
        private string GetHashString(Hashtable args, bool selected)
        {
            string hash = "";
            foreach (string key in args.Keys)
            {
                hash = hash + key + ":" + args[key] + "~";
            }
            if (selected)
            {
                hash = hash + "::" + "SELECTED";
            }
            return hash;
        }

        /// <summary>
        /// Clamps the requested index into range, then scrolls so the selection is visible if the
        /// layout is already known. Example: with 5 entries, index 9 gives selectedIndex 4; an
        /// empty list gives 0.
        /// </summary>
        public void suggestSelectionIndex(int index)
        {
            if (index < 0)
            {
                index = 0;
            }
            if (index < itemList.Count + containerList.Count)
            {
                selectedIndex = index;
            }
            else
            {
                selectedIndex = Math.Max(0, itemList.Count + containerList.Count - 1);
            }

            try
            {
                if (initialisedDetailsView)
                {
                    // the selected index might not be visible as we have updated it outside
                    // the panel (eg. in mediaLibrary we change it when playing a random item)
                    // so we need to make the selected item visible
                    if (selectedIndex < detailsViewVisibleIndex)
                    {
                        detailsViewVisibleIndex = selectedIndex;
                    }
                    // Example: with 8 rows, top 0 and selection 12, the new top is 12 - 7 = 5,
                    // which places the selection on the last row.
                    if (selectedIndex >= detailsViewVisibleIndex + detailsViewRows)
                    {
                        detailsViewVisibleIndex = selectedIndex - (detailsViewRows -1);
                    }

                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns the elements to draw: the optional background, then one element per visible row
        /// from detailsViewVisibleIndex down. When the list is hidden it returns an empty list and
        /// leaves clickableRegions as it was.
        /// </summary>
        public ArrayList GetRenderList()
        {
            ArrayList returnList = new ArrayList();
            if (!visible) return returnList;
            if (!initialisedDetailsView)
            {
                initialisedDetailsView = true;

                // The placement named after namePrefix supplies loc as "x,y", offset as the
                // vertical step between rows, and rows as the number of visible rows. Numbers are
                // parsed with the invariant culture, so a decimal point works under any locale.
                String xpath = "/settings/Placements/Placement[@name=\"" + namePrefix + "\"]";
                Logger.Verbose("loading " + xpath);
                XmlNode settings = skinDocument.SelectSingleNode(xpath);

                string loc = settings.Attributes.GetNamedItem("loc").InnerText;
                float placementX = float.Parse(loc.Substring(0, loc.IndexOf(",")).Trim(), System.Globalization.NumberFormatInfo.InvariantInfo);
                float placementY = float.Parse(loc.Substring(loc.IndexOf(",") + 1).Trim(), System.Globalization.NumberFormatInfo.InvariantInfo);
                detailsViewLocation = new PointF(placementX,placementY);

                detailsViewSpacing = float.Parse(settings.Attributes.GetNamedItem("offset").InnerText, System.Globalization.NumberFormatInfo.InvariantInfo);

                detailsViewRows = int.Parse(settings.Attributes.GetNamedItem("rows").InnerText, System.Globalization.NumberFormatInfo.InvariantInfo);

            }
            // Rebuilt on every render, so clicks resolve only against rows that are currently
            // drawn.
            this.clickableRegions = new Hashtable();

            if (backgroundUiElement != null)
            {
                returnList.Add(backgroundUiElement);
            }

            if (containerList.Count == 0 && itemList.Count == 0) return returnList;

            // Scrolls only as far as needed to keep the selection visible. Example: with 8 rows,
            // top 2 and selection 10, the new top is 3; with selection 1 and top 3, the new top is
            // 1.
            if (detailsViewVisibleIndex + detailsViewRows <= selectedIndex)
            {
                detailsViewVisibleIndex = selectedIndex - detailsViewRows + 1;
            }

            if (selectedIndex < detailsViewVisibleIndex)
            {
                detailsViewVisibleIndex = selectedIndex;
            }

            Logger.Verbose("selectedIndex = "+selectedIndex+"     detailsViewVisibleIndex = "+detailsViewVisibleIndex);
            for (int i = 0; i < detailsViewRows; i++)
            {
                // Stops early on the last page when fewer entries than rows remain.
                if (detailsViewVisibleIndex + i >= itemList.Count + containerList.Count)
                {
                    break;
                }
                Object o;

                if (detailsViewVisibleIndex + i < containerList.Count)
                {
                    o = containerList[detailsViewVisibleIndex + i];
                }
                else
                {
                    o = itemList[detailsViewVisibleIndex + i-containerList.Count];
                }
                bool selected = false;
                if (detailsViewVisibleIndex + i == selectedIndex)
                {
                    selected = true;
                }

                Hashtable itemProperties = null;
                String listName = "";
                if (o is Item)
                {
                    Item item = (Item)o;
                    item.properties["OBJECT_TYPE"] = "Item";
                    // The image name depends on state: ListSelected when selected in an active
                    // list, ListSelectedInactive when selected in an inactive list, and ListNormal
                    // otherwise.
                    if (selected && active)
                    { listName = namePrefix + "ListSelected"; }
                    else if (selected && !active)
                    { listName = namePrefix + "ListSelectedInactive"; }
                    else
                    { listName = namePrefix + "ListNormal"; }
                    // Written into the caller's own property table, so it becomes part of the
                    // cache key and is passed to the skin.
                    item.properties["OBJECT_IMAGE"] = listName;
                    itemProperties = item.properties;
                }
                else if (o is Container)
                {
                    Container container = (Container)o;
                    container.properties["OBJECT_TYPE"] = "Container";
                    if (selected && active)
                    { listName = namePrefix + "ListSelected"; }
                    else if (selected && !active)
                    { listName = namePrefix + "ListSelectedInactive"; }
                    else
                    { listName = namePrefix + "ListNormal"; }

                    container.properties["OBJECT_IMAGE"] = listName;
                    itemProperties = container.properties;
                }

                String hashString = GetHashString(itemProperties, selected);

                float tempX = detailsViewLocation.X;
                float tempY = detailsViewLocation.Y;

                // Every row has the placement's size and differs only in Y: row i sits at loc.Y +
                // i * offset.
                SizeF placementSize = skinHelper2.getPlacementRect(namePrefix).Size;

                GBPVRUiElement uiElement = null;
                // On a cache hit the element is reused, moved to this row and marked most recently
                // used.
                if (itemUiCache.ContainsKey(hashString))
                {
                    uiElement = (GBPVRUiElement)itemUiCache[hashString];
                    RectangleF rect = new RectangleF(tempX, tempY + (i * this.detailsViewSpacing), placementSize.Width, placementSize.Height);
                    uiElement.SetRect(rect);

                    this.itemUiCacheAging.Remove(uiElement);
                    this.itemUiCacheAging.Insert(0, uiElement);
                }
                else
                {
                    RectangleF rect = new RectangleF(tempX, tempY + (i * this.detailsViewSpacing), placementSize.Width,placementSize.Height);
                    Size listImageSize = skinHelper2.getNamedImagePixelSize(listName);
                    // cache is full - we need to remove some items..
                    if (this.itemUiCacheAging.Count > VISIBLE_CACHE_MAXITEMS)
                     {    
                        // When the cache is over its limit, the least recently used element is
                        // taken out of all three cache structures and redrawn for this row instead
                        // of allocating a new image.
                        uiElement = (GBPVRUiElement)itemUiCacheAging[itemUiCacheAging.Count - 1];
                        String hash = (String)itemUiElementHashMap[uiElement];
                        itemUiCache.Remove(hash);
                        itemUiElementHashMap.Remove(uiElement);
                        this.itemUiCacheAging.RemoveAt(itemUiCacheAging.Count - 1);
                        // The reused element moves to this row. If the skin's image size differs
                        // from the cached image's size, a new image is made; otherwise the
                        // existing image is cleared to transparent and redrawn in place.
                        uiElement.SetRect(rect);
                        // check to see if the cached images size is different than one we are drawning on
                        // this occurs when we change skins during the program and need to reset everything
                        if (listImageSize != uiElement.image.Size)
                        {
                            Logger.Verbose("image size changed from cached image....recreating new cached image");
                            System.Drawing.Image image = skinHelper2.getNamedImage(listName, itemProperties);
                            uiElement.image = image;
                        }
                        else
                        {
                            Graphics g = Graphics.FromImage(uiElement.image);
                            g.Clear(Color.Transparent);
                            g.Dispose();
                            Logger.Verbose("Redrawing image....");
                            skinHelper2.getNamedImage(uiElement.image, listName, itemProperties);
                        }
                        // Flagged because the element object is unchanged while its picture is
                        // new.
                        uiElement.forceRefresh = true;
                    }
                    else
                    {
                        // create new Ui ELement and image for Item
                        System.Drawing.Image image = null;
                        Logger.Verbose("drawing image....");
                        image = skinHelper2.getNamedImage(listName, itemProperties);
                        uiElement = new GBPVRUiElement(listName, rect, image);
                    }
                    // Whether recycled or new, the element is registered under the new key at the
                    // front of the aging list.
                    this.itemUiCache[hashString] = uiElement;
                    this.itemUiCacheAging.Insert(0, uiElement);
                    // save the hash this GBPVRUiELement so when it ages and we need
                    // to remove an item we can remove it from the hash
                    this.itemUiElementHashMap[uiElement] = hashString;
                }
                returnList.Add(uiElement);
                // The key is the element's rectangle after SetRect, and it maps to the row's
                // combined index.
                clickableRegions.Add(uiElement.rect, detailsViewVisibleIndex+i);
            }
            return returnList;
        }

        /// <summary>
        /// Moves up by one less than a page. Example: with 8 rows, selection 10 becomes 3; a result
        /// below 0 is clamped to 0.
        /// </summary>
        private void PageUp()
        {
            selectedIndex = selectedIndex - (detailsViewRows - 1);
            if (selectedIndex < 0)
            {
                selectedIndex = 0;
            }
        }
        /// <summary>
        /// Moves down by one less than a page, clamped to the last entry, or to 0 when the list is
        /// empty. Example: with 8 rows and 20 entries, selection 3 becomes 10 and selection 15
        /// becomes 19.
        /// </summary>
        private void PageDown()
        {
            selectedIndex = selectedIndex + (detailsViewRows - 1);
            if (selectedIndex >= containerList.Count + itemList.Count - 1)
            {
                selectedIndex = Math.Max(0, containerList.Count + itemList.Count - 1);
            }
        }

        /// <summary>
        /// Asks the skin helper to release its own resources first. Then it gathers every cached
        /// row element plus any background, uiElement and itemPosElement and hands them to the
        /// plugin helper for release.
        /// </summary>
        public void Dispose()
        {
            skinHelper2.DisposeResources();
            ArrayList disposeList = new ArrayList();
            foreach (GBPVRUiElement uiElement in itemUiCache.Values)
            {
                disposeList.Add(uiElement);
            }
            if (backgroundUiElement != null)
            {
                disposeList.Add(backgroundUiElement);
            }
            if (uiElement != null)
            {
                disposeList.Add(uiElement);
            }
            if (itemPosElement != null)
            {
                disposeList.Add(itemPosElement);
            }
            PluginHelperFactory.getPluginHelper().DisposeResources(disposeList);
        }

        /// <summary>
        /// Returns true when the key changed something that needs redrawing. Commands mapped by
        /// keyHelper are tried first. Any key that maps to neither page command falls through to
        /// the raw key codes below.
        /// </summary>
        public bool OnKeyDown(KeyEventArgs e)
        {
            bool needsRedrawing = true;
            if (keyHelper != null)
            {
                needsRedrawing = true;
                switch (keyHelper.KeyMapping(e))
                {
                    case "LIBRARY_PAGE_UP": this.PageUp(); break;
                    case "LIBRARY_PAGE_DOWN": this.PageDown(); break;
                    default: needsRedrawing = false; break;
                }
            }
            else
            {
                needsRedrawing = false;
            }
            if (!needsRedrawing)
            {
                needsRedrawing = true;
                switch (e.KeyCode)
                {
                    // Up and Down stop at the ends rather than wrapping.
                    case System.Windows.Forms.Keys.Up:
                        if (this.selectedIndex > 0)
                        {
                            selectedIndex--;
                        }
                        break;
                    case System.Windows.Forms.Keys.Down:
                        if (this.selectedIndex < this.containerList.Count + this.itemList.Count - 1)
                        {
                            selectedIndex++;
                        }
                        break;
                    case System.Windows.Forms.Keys.PageUp:
                        this.PageUp();
                        break;
                    case System.Windows.Forms.Keys.PageDown:
                        this.PageDown();
                        break;
                    // Ctrl+Right pages down and Ctrl+Left pages up, unless
                    // DisableSkipForPageUpDown was called; in that case the key is reported as
                    // unhandled. Plain Left and Right leave the list through the callback.
                    case System.Windows.Forms.Keys.Right:
                        if (e.Control)
                        {
                            if (useSkipKeysForPageUpDown)
                            {
                                this.PageDown();
                            }
                            else
                            {
                                needsRedrawing = false;
                            }
                        }
                        else
                        {
                            this.callback.ExitRight();
                        }
                        break;
                    case System.Windows.Forms.Keys.Left:
                        if (e.Control)
                        {
                            if (useSkipKeysForPageUpDown)
                            {
                                this.PageUp();
                            }
                            else
                            {
                                needsRedrawing = false;
                            }
                        }
                        else
                        {
                            this.callback.ExitLeft();
                        }
                        break;
                    case System.Windows.Forms.Keys.Enter:
                        // Ignored when the list is empty. Otherwise the selected container or item
                        // is passed to ActivateItem.
                        if (this.containerList.Count == 0 && this.itemList.Count == 0) break;
                        Object selectedObject = null;
                        Logger.Verbose("selectedIndex = "+this.selectedIndex);
                        if (this.selectedIndex >= this.containerList.Count)
                        {
                            selectedObject = this.itemList[this.selectedIndex - this.containerList.Count];
                        }
                        else
                        {
                            selectedObject = this.containerList[this.selectedIndex];
                        }
                        this.callback.ActivateItem(selectedObject);
                        break;
                    default: needsRedrawing = false; break;

                }
            }
            return needsRedrawing;
        }

        /// <summary>
        /// Hit-tests against the rows of the last render, with edges inclusive, and selects the
        /// first match. Returns false if the point is outside every row.
        /// </summary>
        public bool OnUiClick(PointF location)
        {
            foreach (RectangleF rect in clickableRegions.Keys)
            {
                if ((location.X >= rect.X && location.X <= rect.X + rect.Width) &&
                    (location.Y >= rect.Y && location.Y <= rect.Y + rect.Height))
                {
                    selectedIndex = (int)clickableRegions[rect];

                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// A hit activates whatever selectedIndex holds, not the index stored for the clicked
        /// rectangle, so it relies on a preceding single click having selected that row. The object
        /// is also kept in the selectedObject field.
        /// </summary>
        public bool OnUiDoubleClick(PointF location)
        {
            foreach (RectangleF rect in clickableRegions.Keys)
            {
                if ((location.X >= rect.X && location.X <= rect.X + rect.Width) &&
                    (location.Y >= rect.Y && location.Y <= rect.Y + rect.Height))
                {
                    if (selectedIndex >= 0 && selectedIndex < containerList.Count + itemList.Count)
                    {
                        if (selectedIndex < containerList.Count)
                        {
                            selectedObject = containerList[selectedIndex];
                        }
                        else
                        {
                            selectedObject = itemList[selectedIndex - containerList.Count];
                        }
                        this.callback.ActivateItem(selectedObject);
                    }
                    return true;
                }
            }
            return false;
        }
    }
}
