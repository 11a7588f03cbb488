/*
 * Reads a skin's XML definitions and turns named entries into drawing resources: colors, brushes,
 * fonts, placement rectangles, and composite images drawn onto bitmaps. The static skin root and
 * skin directory must be set before an instance is built, because the constructor builds every
 * file path from them. Each instance loads its skin file, falling back to the default skin
 * directory. It also loads that skin's baseskin.xml and, when present, a translation file. Most
 * lookups search the skin document first, then the base skin document, and some also search a
 * third standard document when it is non-null. Results are cached per instance in Hashtables, and
 * the coordinates in the XML are percentages that are scaled to pixels only when drawing.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Collections;
using System.Xml;
using System.IO;
using System.Runtime.InteropServices;
using System.Globalization;
using System.Reflection;
using Microsoft.Win32;

namespace GBPVRX2
{
	/// <summary>
	/// One instance serves one skin XML file. The static fields (skin paths, default screen size,
	/// font divisor, animation flag, translation log) are shared by every instance, while caches
	/// and documents belong to the instance.
	/// </summary>
	public class SkinHelper2 {

		/// <summary>
		/// A DrawImage element whose filename is an '@' parameter can map to an object implementing
		/// this instead of an Image. It is called with the full parameter table, the parameter key
		/// including its '@', and the element's target size in whole pixels. Whatever image it
		/// returns is drawn into the element's rectangle.
		/// </summary>
		public interface GetImageCallback {
			Image GetImage (Hashtable parameters, string name, int width, int height);
		}

		/// <summary>
		/// The filename is relative to the skin directory. If neither the current skin nor the
		/// default skin has the file, filepath keeps the current-skin path, so XmlDocument.Load
		/// throws FileNotFoundException and no instance is created.
		/// </summary>
		public SkinHelper2(String filename) {
			this.filename=filename;
			// Size is a struct, so this copies the static default. A later SetCurrentScreenSize
			// call does not change instances that already exist; only OverrideScreenSize does.
			currentScreenSize=defaultScreenSize;

			// load the skin XML file, if the specific skin doesn't have it, load the default skin file
			String filepath=(skinRoot+currentSkinDirectory+filename).Replace('\\', Path.DirectorySeparatorChar);
			// Paths are built with backslashes and converted to the platform separator only when
			// testing and loading. The log messages therefore show the unconverted form.
			if (!File.Exists(filepath)) {
				GBPVR.Public.Logger.Warning("requested skin file not found: "+skinRoot+currentSkinDirectory+filename);
				if (File.Exists((skinRoot+defaultSkinDirectory+filename).Replace('\\', Path.DirectorySeparatorChar))) {
				    filepath=(skinRoot+defaultSkinDirectory+filename).Replace('\\', Path.DirectorySeparatorChar);
					GBPVR.Public.Logger.Warning("using file from default skin instead: "+filepath);
				}
			}
            document=new XmlDocument();
			document.Load(filepath);

			// load the skin's base settings file
			baseSkinDocument=new XmlDocument();
			// baseskin.xml is looked up only in the current skin directory, with no default-skin
			// fallback. A missing or malformed file makes the constructor throw.
			baseSkinDocument.Load((skinRoot+currentSkinDirectory+"baseskin.xml").Replace('\\', Path.DirectorySeparatorChar));

			try {
				// get the defaults
				String xpath="/settings/TextStyles/TextStyle[@name=\"DefaultTextStyle\"]";
                // The DefaultTextStyle attributes replace the field initializers (Courier, 8,
                // Bold) one by one. Any attribute that is absent keeps its initializer, and
                // getNamedFont later uses these values for styles that omit the same attributes.
                // Errors here are only logged.
                XmlNode node=baseSkinDocument.SelectSingleNode(xpath);
				if (node!=null) {
					if (node.Attributes.GetNamedItem("typeFace")!=null) {
						defaultFontTypeFace=node.Attributes.GetNamedItem("typeFace").InnerText;
					}
					if (node.Attributes.GetNamedItem("size")!=null) {
						defaultFontSize=node.Attributes.GetNamedItem("size").InnerText;
					}
					if (node.Attributes.GetNamedItem("style")!=null) {
						defaultFontStyle=node.Attributes.GetNamedItem("style").InnerText;
					}
				}
			} catch (Exception e) {
				GBPVR.Public.Logger.Verbose("Unexpected error finding default textstyle attributes: "+e.ToString());
			}

			// resource directory
			resourceDirectory=Path.GetDirectoryName(filepath)+"\\";

			// open the translation file
			if (File.Exists(defaultTranslationFile)) {
				// The document and the translations table are created together, so getTranslation
				// treats a missing file as "no translation" and returns its input unchanged. A
				// relative defaultTranslationFile is resolved against the process working
				// directory.
				translationsDocument=new XmlDocument();
				translationsDocument.Load(defaultTranslationFile);
				translations=new Hashtable();
			}

			// log untranslated strings?
			logTranslations=false;
			// CreateSubKey opens the key, creating it if needed. A missing value reads as 0, so
			// logging stays off unless the value is exactly 1.
			RegistryKey r2=Registry.CurrentUser.CreateSubKey("Software\\solridor");
			int LogTranslations=(int)r2.GetValue("LogTranslations", 0);  
			r2.Close();
			if (LogTranslations == 1) {
				logTranslations=true;
				// The writer is static, so it is opened at most once per process and shared by all
				// instances. If opening fails, only this instance's flag is cleared, and the next
				// instance will try to open it again because the writer is still null.
				if (translationLogWriter==null) {
					try {
						translationLogWriter=File.CreateText("c:\\translate.txt");
					} catch (Exception) {
						GBPVR.Public.Logger.Verbose("Unable to open c:\\translate.txt. Logging disabled.");
						logTranslations=false;
					}
				}
			}
		}

		// sets the default for all instances
		public static void setDefaultLanguageFile (String filename) {
			// Only instances constructed after this call use the new file, because the translation
			// document is loaded in the constructor.
			defaultTranslationFile=filename;
		}


		/// <summary>
		/// Both parts are made to end in a backslash so the constructor can simply concatenate root
		/// + directory + filename. For example, "C:\skins" and "Blue" become "C:\skins\" and
		/// "Blue\", giving "C:\skins\Blue\" followed by the filename.
		/// </summary>
		public static void setSkinDirectories (String skinRootTemp, String currentSkinDirectoryTemp) {
			skinRoot=skinRootTemp;
			if (!skinRoot.EndsWith("\\")) {
				skinRoot+="\\";
			}
			
			currentSkinDirectory=currentSkinDirectoryTemp;
			if (!currentSkinDirectory.EndsWith("\\")) {
				currentSkinDirectory=currentSkinDirectory+"\\";  
			}
		}

		/// <summary>
		/// Only the static flag changes. Nothing in this class reads it except animationEnabled.
		/// </summary>
		public static void disableAnimation() {
			animate=false;
		}

		public static bool animationEnabled() {
			return animate;
		}

		public static void setFontDivisor (float divisor) {
			fontDivisor=divisor;
		}

		/// <summary>
		/// The cache is static, so the first instance to resolve a name fixes its type for every
		/// instance, even one loaded from a different skin file. A name that is not found is not
		/// cached; it returns "" and is queried again on each call.
		/// </summary>
		public String getAnimationType(String name) {
			if (animationType.ContainsKey(name)) {
				return (String) animationType[name];
			}

			// specific animation type?
			String xpath="/settings/Animations/Animation[@name=\""+name+"\"]";
			// Only this instance's skin document is searched, not the base skin documents.
			XmlNode aniType=document.SelectSingleNode(xpath);
			if (aniType!=null && aniType.Attributes.GetNamedItem("type")!=null) {
				String theType=aniType.Attributes.GetNamedItem("type").InnerText;
				animationType[name]=theType;
				return theType;
			} else {
				return "";
			}
		}

		/// <summary>
		/// These two static methods work on the default used by instances constructed later.
		/// GetCurrentScreenSize returns that default, not any per-instance override.
		/// </summary>
		public static void SetCurrentScreenSize(Size size) {
			defaultScreenSize=size;
		}

		public static Size GetCurrentScreenSize() {
			return defaultScreenSize;
		}

		/// <summary>
		/// This affects only this instance's later scaling. Fonts already in fontCache keep the
		/// size computed when they were first built.
		/// </summary>
		public void OverrideScreenSize(Size size) {
			currentScreenSize=size;
		}


		/// <summary>
		/// Only images held in imageCache are disposed; those are the ones DrawImage loaded from
		/// files. Fonts, brushes and images passed in through parameters are not touched here.
		/// </summary>
		public void DisposeResources() {
			foreach (System.Drawing.Image image in imageCache.Values) {
				image.Dispose();
			}
		}

		/// <summary>
		/// A name that exists under the resource directory wins over the same name taken as given.
		/// The bytes are copied into a MemoryStream so the file itself is not held open by the
		/// Image. The method returns null when no file is found or decoding throws; the error is
		/// logged.
		/// </summary>
		public Image loadImageFromFile(String filename) {
			Image returnableImage=null;
			try {
				// maybe we need to merge the filename with the resource directory name
				if (File.Exists((resourceDirectory+filename).Replace('\\', Path.DirectorySeparatorChar))) {
					filename=(resourceDirectory+filename).Replace('\\', Path.DirectorySeparatorChar);
				}

				if (File.Exists(filename)) {
					MemoryStream f=new MemoryStream(File.ReadAllBytes(filename));
					returnableImage=System.Drawing.Image.FromStream(f);
				}
			} catch (Exception e) {
				GBPVR.Public.Logger.Warning("Unexpected error in SkinHelper.loadImageFromFile("+filename+"): "+e.ToString());
			}

            return returnableImage;
		}


		public static double GetAnimationTime() {
			// The counter frequency is queried once, lazily, and kept in a static field, since it
			// does not change while the process runs.
			if (animationTimerFrequency==0) {
				QueryPerformanceFrequency(out animationTimerFrequency);
			}

			// The result is in seconds. For example, a counter value of 30,000,000 at a frequency
			// of 10,000,000 gives 3.0.
			long defaultValue=0;
            QueryPerformanceCounter(out defaultValue);
			return ((double) defaultValue) / ((double) animationTimerFrequency);
		}

		public Size getCurrentScreenSize() {
			return currentScreenSize;
		}

		/// <summary>
		/// These are Win32 calls, so animation timing depends on kernel32 being available.
		/// </summary>
		[DllImport ("kernel32.dll")]
		static extern int QueryPerformanceCounter(out long count);
		[DllImport ("kernel32.dll")]
		static extern int QueryPerformanceFrequency(out long count);

		/// <summary>
		/// Returns true when a CompositeImage of that name exists in any of the three documents,
		/// searched in order.
		/// </summary>
		public bool checkCompositeImageDefined(String name) {
			String xpath="/settings/CompositeImages/CompositeImage[@name=\""+name+"\"]";
			XmlNode node=document.SelectSingleNode(xpath);
			if (node==null) {
				if (baseSkinDocument!=null) {
					node=baseSkinDocument.SelectSingleNode(xpath);
				}
				if (node==null && standardBaseSkinDocument!=null) {
					node=standardBaseSkinDocument.SelectSingleNode(xpath);
				}
				if (node==null) {
					return false;
				}
			}
			return true;
		}


		/// <summary>
		/// The cache key adds the rectangle's ToString, so one name drawn at different sizes gets
		/// separate entries. A color value containing ':' is a gradient written
		/// "Mode:color1-color2" or "Mode:SigmaBell:color1-color2". Gradient brushes are built new
		/// on each call and never cached; only solid brushes are. A missing entry returns
		/// Brushes.White without caching.
		/// </summary>
		public Brush getNamedBrush(string name, Rectangle rect) {
			string keyName=name+rect.ToString();
			if (!namedBrushCache.ContainsKey(keyName)) {
				String xpath="/settings/NamedColors/NamedColor[@name=\""+name+"\"]";
				XmlNode node=document.SelectSingleNode(xpath);
				if (node==null) {
					if (baseSkinDocument!=null) {
						node=baseSkinDocument.SelectSingleNode(xpath);
					}
					if (node==null && standardBaseSkinDocument!=null) {
						node=standardBaseSkinDocument.SelectSingleNode(xpath);
					}
					if (node==null) {
                        GBPVR.Public.Logger.Error("Unable to find brush node: "+xpath);
						return Brushes.White;
					}
				}
				
				string theColor=node.Attributes.GetNamedItem("color").InnerText;

				// is it a gradient brush?
				if (theColor.IndexOf(":")!=(-1)) {
					// Any mode prefix other than the three tested ones, such as "Horizontal",
					// gives a horizontal gradient.
					LinearGradientMode gradientDirection=LinearGradientMode.Horizontal;
					if (theColor.StartsWith("Vertical")) {
						gradientDirection=LinearGradientMode.Vertical;
					} else if (theColor.StartsWith("ForwardDiagonal")) {
						gradientDirection=LinearGradientMode.ForwardDiagonal;
					} else if (theColor.StartsWith("BackwardDiagonal")) {
						gradientDirection=LinearGradientMode.BackwardDiagonal;
					}
					string rest=theColor.Substring(theColor.IndexOf(":")+1);

					// plus sigma bell?
					bool sigmabell=false;
					// For "Vertical:SigmaBell:Black-Blue", rest is first "SigmaBell:Black-Blue".
					// The prefix before the next ':' sets sigmabell, and rest becomes
					// "Black-Blue".
					if (rest.IndexOf(":")!=(-1)) {
						if (rest.Substring(0, rest.IndexOf(":"))=="SigmaBell") {
							sigmabell=true;
						}
						rest=rest.Substring(rest.IndexOf(":")+1);
					}

					// The first color is the text in rest before its first '-'. The second color
					// is the text in the whole value after the first '-'; for
					// "Vertical:Black-Blue" these are "Black" and "Blue".
					Color col1=this.getNamedColor(rest.Substring(0, rest.IndexOf("-")));
					Color col2=this.getNamedColor(theColor.Substring(theColor.IndexOf("-")+1));

					// A zero-width rectangle returns a transparent brush, because
					// LinearGradientBrush throws ArgumentException on an empty rectangle.
					if (rect.Width==0) {
						return Brushes.Transparent;
					}
					LinearGradientBrush br=new LinearGradientBrush (rect, col1, col2, gradientDirection);
					if (sigmabell) {
						// The blend peaks at the middle of the gradient (focus 0.5) at half
						// strength (scale 0.5). This gives a bell-shaped falloff toward both
						// edges.
						br.SetSigmaBellShape(0.5f, 0.5f);
					}
					return br;

				} else {
					// not a gradient brush
					namedBrushCache[keyName]=new SolidBrush(getNamedColor(theColor));
				}


			}
			return (Brush) namedBrushCache[keyName];
		}


		/// <summary>
		/// Unknown names fall back to white.
		/// </summary>
		public Brush getNamedBrush(string name) {
			return getNamedBrush(name, Brushes.White);
		}

		/// <summary>
		/// The cache key is the name alone, and unknown names return defaultBrush without being
		/// cached, so the lookup repeats on each call. Unlike the rectangle overload, gradient
		/// brushes are cached here.
		/// </summary>
		public Brush getNamedBrush(string name, Brush defaultBrush) {
			if (!namedBrushCache.ContainsKey(name)) {
				String xpath="/settings/NamedColors/NamedColor[@name=\""+name+"\"]";
				XmlNode node=document.SelectSingleNode(xpath);
				if (node==null) {
					if (baseSkinDocument!=null) {
						node=baseSkinDocument.SelectSingleNode(xpath);
					}
					if (node==null && standardBaseSkinDocument!=null) {
						node=standardBaseSkinDocument.SelectSingleNode(xpath);
					}
					if (node==null) {
                        GBPVR.Public.Logger.Error("Unable to find brush node: "+xpath);
						return defaultBrush;
					}
				}
				string theColor=node.Attributes.GetNamedItem("color").InnerText;

				// is it a gradient brush?
				if (theColor.IndexOf(":")!=(-1)) {
					LinearGradientMode gradientDirection=LinearGradientMode.Horizontal;
					if (theColor.StartsWith("Vertical")) {
						gradientDirection=LinearGradientMode.Vertical;
					} else if (theColor.StartsWith("ForwardDiagonal")) {
						gradientDirection=LinearGradientMode.ForwardDiagonal;
					} else if (theColor.StartsWith("BackwardDiagonal")) {
						gradientDirection=LinearGradientMode.BackwardDiagonal;
					}
					// LastIndexOf skips every ':'-separated prefix at once. A SigmaBell segment is
					// therefore dropped, and no bell shape is applied in this overload.
					string rest=theColor.Substring(theColor.LastIndexOf(":")+1);
					Color col1=this.getNamedColor(rest.Substring(0, rest.IndexOf("-")));
					Color col2=this.getNamedColor(theColor.Substring(theColor.IndexOf("-")+1));

					// The gradient is laid over a fixed 50x50 square. With the brush's default
					// tiling, it repeats every 50 pixels across whatever is filled.
					namedBrushCache[name]=new LinearGradientBrush (new Rectangle(0, 0, 50, 50), col1, col2, gradientDirection);

				} else {
					// not a gradient brush
					namedBrushCache[name]=new SolidBrush(getNamedColor(theColor));
				}


			}
			return (Brush) namedBrushCache[name];
		}
		

		/// <summary>
		/// Accepts "#RRGGBB", "#AARRGGBB", a System.Drawing.Color property name, or the name of a
		/// NamedColor entry. An empty string throws IndexOutOfRangeException at the first
		/// character.
		/// </summary>
		public Color getNamedColor(string colorName) {
			// is it a hex number?

			if (colorName[0]=='#') {

				// Only length 7 is treated as RGB, and every other '#' length is parsed as ARGB
				// from fixed positions. For example, "#80FF0000" gives alpha 128, red 255, green
				// 0, blue 0.
				if (colorName.Length==7) {
					int r=Int32.Parse(colorName.Substring(1, 2), NumberStyles.HexNumber);
					int g=Int32.Parse(colorName.Substring(3, 2), NumberStyles.HexNumber);
					int b=Int32.Parse(colorName.Substring(5, 2), NumberStyles.HexNumber);
					return Color.FromArgb(r, g, b);
				} else {
					// has alpha level too
					int a=Int32.Parse(colorName.Substring(1, 2), NumberStyles.HexNumber);
					int r=Int32.Parse(colorName.Substring(3, 2), NumberStyles.HexNumber);
					int g=Int32.Parse(colorName.Substring(5, 2), NumberStyles.HexNumber);
					int b=Int32.Parse(colorName.Substring(7, 2), NumberStyles.HexNumber);
					return Color.FromArgb(a, r, g, b);
				} 

			} else {

                Type colorType=Type.GetType("System.Drawing.Color");
				Color emptyColor=new Color();
				// Reflection looks up a static Color property such as "Red" (Color.Red). The
				// default lookup is case-sensitive, so "red" is not found and falls through to the
				// NamedColor search.
				PropertyInfo propInfo=emptyColor.GetType().GetProperty(colorName);
                
				// Only one level of indirection is followed. The NamedColor's value must itself be
				// hex or a Color property name; a value naming another NamedColor resolves to
				// white.
				if (propInfo==null) {
					// translate a named reference to a named colour
					String xpath="/settings/NamedColors/NamedColor[@name=\""+colorName+"\"]";
					XmlNode node=document.SelectSingleNode(xpath);
					if (node==null) {
						if (baseSkinDocument!=null) {
							node=baseSkinDocument.SelectSingleNode(xpath);
						}
						if (node==null && standardBaseSkinDocument!=null) {
							node=standardBaseSkinDocument.SelectSingleNode(xpath);
						}
						if (node==null) {
                            GBPVR.Public.Logger.Error("Unable to find brush node: "+xpath);
							return Color.White;
						}
					}
					if (node!=null) {
						// a hex value?
						string nodeColor=node.Attributes.GetNamedItem("color").InnerText;
						// A '#' value whose length is neither 7 nor 9 is not parsed as hex. It
						// goes to the property lookup below, finds no property, and yields white.
						if (nodeColor.Length==7 || nodeColor.Length==9) {
							if (nodeColor[0]=='#') {								
								if (nodeColor.Length==7) {
									int r=Int32.Parse(nodeColor.Substring(1, 2), NumberStyles.HexNumber);
									int g=Int32.Parse(nodeColor.Substring(3, 2), NumberStyles.HexNumber);
									int b=Int32.Parse(nodeColor.Substring(5, 2), NumberStyles.HexNumber);
									return Color.FromArgb(r, g, b);
								} else if (nodeColor.Length==9) {
									// has alpha level too
									int aa=Int32.Parse(nodeColor.Substring(1, 2), NumberStyles.HexNumber);
									int rr=Int32.Parse(nodeColor.Substring(3, 2), NumberStyles.HexNumber);
									int gg=Int32.Parse(nodeColor.Substring(5, 2), NumberStyles.HexNumber);
									int bb=Int32.Parse(nodeColor.Substring(7, 2), NumberStyles.HexNumber);
									return Color.FromArgb(aa, rr, gg, bb);
								} 
							}
						}

						// Here the node's color text is tried as a Color property name, e.g. a
						// NamedColor "Highlight" with color="Gold" yields Color.Gold.
						propInfo=emptyColor.GetType().GetProperty(node.Attributes.GetNamedItem("color").InnerText);
						if (propInfo==null) {
							return Color.White;
						}

					} else {
						return Color.White;
					}
				}

                // Color's named colors are static properties, so no target object is passed.
                return (Color) propInfo.GetValue(null, null);
			}

		}


		/// <summary>
		/// Builds one solid brush per text style from the style's color, or from defaultFontColour
		/// ("Red") when the style has none. The brush is cached by style name. Unknown styles
		/// return Brushes.White without caching.
		/// </summary>
		public Brush getNamedFontBrush(string name) {
			if (!fontBrushCache.ContainsKey(name)) {
				String xpath="/settings/TextStyles/TextStyle[@name=\""+name+"\"]";
				XmlNode node=document.SelectSingleNode(xpath);
				if (node==null) {
					if (baseSkinDocument!=null) {
						node=baseSkinDocument.SelectSingleNode(xpath);
					}
					if (node==null && standardBaseSkinDocument!=null) {
						node=standardBaseSkinDocument.SelectSingleNode(xpath);
					}
					if (node==null) {
                        GBPVR.Public.Logger.Error("Unable to find brush node: "+xpath);
						return Brushes.White;
					}
				}

				String colorName=defaultFontColour;
				if (node.Attributes.GetNamedItem("color")!=null) {
					colorName=node.Attributes.GetNamedItem("color").InnerText;
				}
                Color namedColor=getNamedColor(colorName);
				SolidBrush br=new SolidBrush(namedColor);
				fontBrushCache[name]=br;
			}
			return (Brush) fontBrushCache[name];
		}

		/// <summary>
		/// This cache is filled only as a side effect of getNamedFont. A style returns null here
		/// until its font has been built at least once.
		/// </summary>
		public Brush getDropShowBrush(string name) {
			if (dropShadowBrushCache.Contains(name)) {
				return (Brush) dropShadowBrushCache[name];
			} else {
				return null;
			}
		}

		/// <summary>
		/// Builds and caches one Font per text style, with attributes missing from the style taken
		/// from the DefaultTextStyle defaults read in the constructor. An unknown style returns a
		/// new Courier 8 font on each call, uncached.
		/// </summary>
		public Font getNamedFont(string name) {
			if (!fontCache.ContainsKey(name)) {
				String xpath="/settings/TextStyles/TextStyle[@name=\""+name+"\"]";
				XmlNode node=document.SelectSingleNode(xpath);
				if (node==null) {
					if (baseSkinDocument!=null) {
						node=baseSkinDocument.SelectSingleNode(xpath);
					}
					if (node==null && standardBaseSkinDocument!=null) {
						node=standardBaseSkinDocument.SelectSingleNode(xpath);
					}
					if (node==null) {
						GBPVR.Public.Logger.Error("Unable to find font node: "+xpath);
						return new Font("Courier", 8);
					}
				}
				
				// type face
				String typeFace=defaultFontTypeFace;
				if (node.Attributes.GetNamedItem("typeFace")!=null) {
					typeFace=node.Attributes.GetNamedItem("typeFace").InnerText;
				}

				// size
				int size=Int32.Parse(defaultFontSize);
				// The size must be an integer; a value like "12.5" makes Int32.Parse throw
				// FormatException.
				if (node.Attributes.GetNamedItem("size")!=null) {
					size=Int32.Parse(node.Attributes.GetNamedItem("size").InnerText);
				}

				// dropshadow
				if (node.Attributes.GetNamedItem("dropShadow")!=null) {
					// A dropShadow color puts a brush into dropShadowBrushCache under the style
					// name. The DrawText rendering in getNamedImage uses it to draw a shadow copy
					// of the text.
					string dropShad=node.Attributes.GetNamedItem("dropShadow").InnerText;
					Color dropShadowColor=getNamedColor(dropShad);
					SolidBrush dropShadowBrush=new SolidBrush(dropShadowColor);
					dropShadowBrushCache[name]=dropShadowBrush;
				}
				
				//style
				String style=defaultFontStyle;
				if (node.Attributes.GetNamedItem("style")!=null) {
					style=node.Attributes.GetNamedItem("style").InnerText;
				}
				// Only "bold" and "italic"/"italics" are recognised, compared without case.
				// Anything else gives Regular, and the two cannot be combined.
				FontStyle fs=FontStyle.Regular;
				if (style.ToLower().Equals("bold")) {
					fs=FontStyle.Bold;
				} else if (style.ToLower().Equals("italics") || style.ToLower().Equals("italic")) {
					fs=FontStyle.Italic;
				}

                // The skin size is scaled by screen height over fontDivisor. For example, height
                // 576 with divisor 400 gives 1.44, so size 8 becomes 11.52 pixels.
                float scaleFactor = ((float)currentScreenSize.Height) / fontDivisor;

				// GraphicsUnit.Pixel makes the size device pixels rather than points, so the
				// result follows screen height directly.
				Font f=new Font(typeFace, ((float) size) * scaleFactor, fs, GraphicsUnit.Pixel);
				fontCache[name]=f;
			}
			return (Font) fontCache[name];
		}

		/// <summary>
		/// Searches only the skin and base skin documents. It returns null, after logging a
		/// warning, when neither has the placement.
		/// </summary>
		public XmlNode getPlacementNode (String name) {
			String xpath="/settings/Placements/Placement[@name=\""+name+"\"]";
			XmlNode node=document.SelectSingleNode(xpath);
			if (node==null) {
				node=baseSkinDocument.SelectSingleNode(xpath);
			}
			if (node==null) {
				GBPVR.Public.Logger.Warning("Placement node not found: "+xpath);
			}

			return node;
		}

		/// <summary>
		/// Same two-document search as getPlacementNode, without logging.
		/// </summary>
		public bool checkPlacementRectDefined(String name) {
			// find the placement loc attribute
			String xpath="/settings/Placements/Placement[@name=\""+name+"\"]";
			XmlNode node=document.SelectSingleNode(xpath);
			if (node==null) {
				node=baseSkinDocument.SelectSingleNode(xpath);
			}
			if (node==null) {
                return false;
			}
            return true;
		}

		/// <summary>
		/// Returns loc and size as written in the XML, in percentage units and not scaled to
		/// pixels. A missing placement gives (0, 0, 100, 100).
		/// </summary>
		public RectangleF getPlacementRect(String name) {
			// find the placement loc attribute
			String xpath="/settings/Placements/Placement[@name=\""+name+"\"]";
			XmlNode node=document.SelectSingleNode(xpath);
			if (node==null) {
				node=baseSkinDocument.SelectSingleNode(xpath);
			}

			if (node==null) {
				GBPVR.Public.Logger.Warning("node not found: "+xpath);
				return new RectangleF(0, 0, 100, 100);
			}

			String loc=node.Attributes.GetNamedItem("loc").InnerText;
			// "x, y" is split at the first comma and parsed with the invariant culture, so the
			// decimal separator is always '.'. For example, loc "10, 20" gives x = 10 and y = 20.
			float x=float.Parse(loc.Substring(0, loc.IndexOf(",")).Trim(), NumberFormatInfo.InvariantInfo);
			float y=float.Parse(loc.Substring(loc.IndexOf(",")+1).Trim(), NumberFormatInfo.InvariantInfo);

			// get the place size attribute, if it has one
			float sizew=100;
			float sizeh=100;
			// A placement without its own size takes the size of the CompositeImage with the same
			// name. If that does not exist either, the whole result becomes (0, 0, 100, 100),
			// discarding the parsed loc.
			if (node.Attributes.GetNamedItem("size")==null) {
				// placement has no size attribute, look for one on the definition node instead
				xpath="/settings/CompositeImages/CompositeImage[@name=\""+name+"\"]";
				node=document.SelectSingleNode(xpath);
				if (node==null) {
					node=baseSkinDocument.SelectSingleNode(xpath);
				}
				if (node==null) {
                    GBPVR.Public.Logger.Verbose("getPlacementRect() size not specified on either Placement or CompositeImage with matching name");
					return new RectangleF(0, 0, 100, 100);
				}
                
				String temp=node.Attributes.GetNamedItem("size").InnerText;
				sizew=float.Parse(temp.Substring(0, temp.IndexOf(",")).Trim(), NumberFormatInfo.InvariantInfo);
				sizeh=float.Parse(temp.Substring(temp.IndexOf(",")+1).Trim(), NumberFormatInfo.InvariantInfo);
			} else {
                
				String temp=node.Attributes.GetNamedItem("size").InnerText;
				sizew=float.Parse(temp.Substring(0, temp.IndexOf(",")).Trim(), NumberFormatInfo.InvariantInfo);
				sizeh=float.Parse(temp.Substring(temp.IndexOf(",")+1).Trim(), NumberFormatInfo.InvariantInfo);
			}


			// For loc "10,20" and size "30.5,40", the result is (10, 20, 30.5, 40).
			return new RectangleF (x, y, sizew, sizeh);

		}


		/// <summary>
		/// Returns the placement's loc in percentage units, or (0, 0) when the placement is
		/// missing.
		/// </summary>
		public PointF getPlacementPos(String name) {
			// find the placement loc attribute
			String xpath="/settings/Placements/Placement[@name=\""+name+"\"]";
			XmlNode node=document.SelectSingleNode(xpath);
			if (node==null) {
				node=baseSkinDocument.SelectSingleNode(xpath);
			}
			if (node==null) {
				GBPVR.Public.Logger.Error("Failed to find node: "+xpath);
				return new PointF(0, 0);
			}

			String loc=node.Attributes.GetNamedItem("loc").InnerText;
			float x=float.Parse(loc.Substring(0, loc.IndexOf(",")).Trim(), NumberFormatInfo.InvariantInfo);
			float y=float.Parse(loc.Substring(loc.IndexOf(",")+1).Trim(), NumberFormatInfo.InvariantInfo);
			return new PointF (x, y);
		}


		/// <summary>
		/// Returns the raw percentage size of a composite image, or (100, 100) when it is missing.
		/// </summary>
		public SizeF getNamedImageRelativeSize(String name) {
			// find the image loc attribute
			String xpath="/settings/CompositeImages/CompositeImage[@name=\""+name+"\"]";
			XmlNode node=document.SelectSingleNode(xpath);
			if (node==null) {
				node=baseSkinDocument.SelectSingleNode(xpath);
			}
			if (node==null) {
				GBPVR.Public.Logger.Error("Failed to find node: "+xpath);
				return new SizeF(100, 100);
			}

			String size=node.Attributes.GetNamedItem("size").InnerText;
			float sizeX=float.Parse(size.Substring(0, size.IndexOf(",")).Trim(), NumberFormatInfo.InvariantInfo);
			float sizeY=float.Parse(size.Substring(size.IndexOf(",")+1).Trim(), NumberFormatInfo.InvariantInfo);
			return new SizeF(sizeX, sizeY);
		}

		/// <summary>
		/// Maps each Element's name to its loc and size rectangle, in percentage units. The base
		/// skin is used only when the skin document has no elements at all for the name. An unknown
		/// image yields an empty table after logging.
		/// </summary>
		public Hashtable getNamedImageElementRects (String name) {
			Hashtable theHash=new Hashtable();

			// find all elements within this image
			String xpath="/settings/CompositeImages/CompositeImage[@name=\""+name+"\"]/Element";
			XmlNodeList nodeList=document.SelectNodes(xpath);
			if (nodeList.Count==0) {
				if (baseSkinDocument!=null) {
					nodeList=baseSkinDocument.SelectNodes(xpath);
				}
				if (nodeList.Count==0) {
					GBPVR.Public.Logger.Error("Unable to find named image elements rects: "+xpath);
				}
			}

			foreach (XmlNode node in nodeList) {
				String name2=node.Attributes.GetNamedItem("name").InnerText;
				String loc=node.Attributes.GetNamedItem("loc").InnerText;
				float x=float.Parse(loc.Substring(0, loc.IndexOf(",")).Trim(), NumberFormatInfo.InvariantInfo);
				float y=float.Parse(loc.Substring(loc.IndexOf(",")+1).Trim(), NumberFormatInfo.InvariantInfo);
				PointF loc2=new PointF(x, y);

				String size=node.Attributes.GetNamedItem("size").InnerText;
				float x2=float.Parse(size.Substring(0, size.IndexOf(",")).Trim(), NumberFormatInfo.InvariantInfo);
				float y2=float.Parse(size.Substring(size.IndexOf(",")+1).Trim(), NumberFormatInfo.InvariantInfo);
				SizeF size3=new SizeF(x2, y2);

				// Hashtable.Add throws ArgumentException if two Elements share a name.
				theHash.Add(name2, new RectangleF(loc2, size3));
			}

			return theHash;
		}

		/// <summary>
		/// Converts the composite image's percentage size to pixels of this instance's screen size.
		/// The result is truncated, not rounded.
		/// </summary>
		public Size getNamedImagePixelSize(String name) {
			// find the image loc attribute
			String xpath="/settings/CompositeImages/CompositeImage[@name=\""+name+"\"]";
			XmlNode node=document.SelectSingleNode(xpath);
			if (node==null) {
				node=baseSkinDocument.SelectSingleNode(xpath);
			}
			if (node==null) {
				GBPVR.Public.Logger.Error("Failed to find node: "+xpath);
				return currentScreenSize;
			}

			String size=node.Attributes.GetNamedItem("size").InnerText;
			// For a 720x576 screen and size "50,25", the result is 360 by 144 pixels. A missing
			// image returns the full screen size.
			float sizeX=(((float) currentScreenSize.Width)/100)*float.Parse(size.Substring(0, size.IndexOf(",")).Trim(), NumberFormatInfo.InvariantInfo);
			float sizeY=(((float) currentScreenSize.Height)/100)*float.Parse(size.Substring(size.IndexOf(",")+1).Trim(), NumberFormatInfo.InvariantInfo);
			return new Size((int) sizeX, (int) sizeY);
		}

		public Image getNamedImage(String name, Hashtable parameters) {

			// find the image loc attribute
			String xpath="/settings/CompositeImages/CompositeImage[@name=\""+name+"\"]";
			XmlNode node=document.SelectSingleNode(xpath);
			if (node==null) {
				node=baseSkinDocument.SelectSingleNode(xpath);
			}
			if (node==null) {
				GBPVR.Public.Logger.Error("Failed to find node: "+xpath);
				// With a null image the private overload searches for the same name again, fails
				// again, and returns its 20x20 placeholder bitmap.
				return getNamedImage((Image) null, name, parameters);
			}

			String size=node.Attributes.GetNamedItem("size").InnerText;
			float sizeX=(((float) currentScreenSize.Width)/100)*float.Parse(size.Substring(0, size.IndexOf(",")).Trim(), NumberFormatInfo.InvariantInfo);
			float sizeY=(((float) currentScreenSize.Height)/100)*float.Parse(size.Substring(size.IndexOf(",")+1).Trim(), NumberFormatInfo.InvariantInfo);

			// The bitmap is sized by the same truncating percentage scaling as
			// getNamedImagePixelSize. The child elements are then drawn into it relative to its
			// own width and height.
			Image tempImage=new Bitmap((int) sizeX, (int) sizeY);

			tempImage=this.getNamedImage(tempImage, name, parameters);

            return tempImage;

		}

		/// <summary>
		/// Combines the element's loc and size; each part becomes zeros if the element or that
		/// attribute is missing.
		/// </summary>
		public RectangleF getNamedImageElementRect(String name, String element) {
			PointF pos=getNamedImageElementPos(name, element);
			SizeF size=getNamedImageElementSize(name, element);
			return new RectangleF(pos, size);
		}

		/// <summary>
		/// Returns the element's loc in percentage units. The result is (0, 0) when the element or
		/// its loc attribute is absent.
		/// </summary>
		public PointF getNamedImageElementPos(String name, String element) {

			PointF the_pos=new PointF(0.0F, 0.0F);

			// find the image loc attribute
			String xpath="/settings/CompositeImages/CompositeImage[@name=\""+name+"\"]/Element[@name=\""+element+"\"]";
			XmlNode node=document.SelectSingleNode(xpath);

			if (node==null) {
				if (baseSkinDocument!=null) {
					node=baseSkinDocument.SelectSingleNode(xpath);
				}
				if (node==null) {
					GBPVR.Public.Logger.Error("Unable to find named image pos: "+xpath);
				}
			}

			if (node!=null && node.Attributes.GetNamedItem("loc")!=null) {
				string loc=node.Attributes.GetNamedItem("loc").InnerText;
				float locX=float.Parse(loc.Substring(0, loc.IndexOf(",")).Trim(), NumberFormatInfo.InvariantInfo);
				float locY=float.Parse(loc.Substring(loc.IndexOf(",")+1).Trim(), NumberFormatInfo.InvariantInfo);
				the_pos=new PointF(locX, locY);
			}

			return the_pos;
		}

		/// <summary>
		/// Returns the element's size in percentage units. The result is (0, 0) when the element or
		/// its size attribute is absent.
		/// </summary>
		public  SizeF getNamedImageElementSize(String name, String element) {

            SizeF the_size = new SizeF(0.0F, 0.0F);

			// find the image loc attribute
			String xpath="/settings/CompositeImages/CompositeImage[@name=\""+name+"\"]/Element[@name=\""+element+"\"]";
			XmlNode node=document.SelectSingleNode(xpath);
			if (node==null) {
				if (baseSkinDocument!=null) {
					node=baseSkinDocument.SelectSingleNode(xpath);
				}
				if (node==null) {
					GBPVR.Public.Logger.Error("Unable to find named image size: "+xpath);
				}
			}

			if (node!=null&&node.Attributes.GetNamedItem("size")!=null) {
				string size=node.Attributes.GetNamedItem("size").InnerText;
				float sizeX=float.Parse(size.Substring(0, size.IndexOf(",")).Trim(), NumberFormatInfo.InvariantInfo);
				float sizeY=float.Parse(size.Substring(size.IndexOf(",")+1).Trim(), NumberFormatInfo.InvariantInfo);
				the_size=new SizeF(sizeX, sizeY);
			}

            return the_size;
		}

		/// <summary>
		/// Returns this instance's live document, so edits a caller makes are seen by any later
		/// lookup that is not already cached.
		/// </summary>
		public XmlDocument getBackingDocument() {
			return document;
		}

		/// <summary>
		/// Looks text up as an originalText entry in the translation file and caches every answer,
		/// including unchanged ones. When no translation file was loaded, it returns the text as
		/// given.
		/// </summary>
		public string getTranslation (string text) {

			if (text==null) {
				return "";
			}

			// log text that gets translated?
			if (logTranslations) {
				// knownTranslationsList is static, so each distinct text is written to the log
				// once per process. The writer is flushed after each line so the log is complete
				// even if the process stops abruptly.
				if (!knownTranslationsList.Contains(text)) {
					knownTranslationsList.Add(text);
					translationLogWriter.WriteLine("\""+text+"\"");
					translationLogWriter.Flush();
				}
			}


			// Both are null when the translation file was missing at construction, which makes
			// this a plain pass-through.
			if (translationsDocument==null || translations==null) {
				return text;
			}

			// if we've translated it already, just return it from the hashtable
			// for performance, we cache all translations that are done
			if (translations.ContainsKey(text)) {
				return (string) translations[text];
			}

			string translatedValue=text;

			// hasn't been translated, check the file to see if there's an entry
			try {
				// The text is placed inside a double-quoted XPath literal. A text containing a
				// double quote makes the query invalid; the exception is swallowed, and the
				// original text is used and cached.
				XmlNode node=translationsDocument.SelectSingleNode("/language/translate[@originalText=\""+text+"\"]");
				if (node!=null) {
					translatedValue=node.Attributes.GetNamedItem("translatedText").InnerText;
				}
			} catch (Exception ) {
			}

			// store the translation, even if the text is being translated into the same text
			// this avoids XmlDocument lookups for performance
			translations[text]=translatedValue;

            return translatedValue;
		}

		private float getNamedFloatValue(String text, Hashtable parameters) {
			// A value starting with '@' is resolved first from an int parameter under the same key
			// (including the '@'). It is next resolved from a NamedValue named without the '@'.
			// Anything else is parsed as a number; an empty string throws at the first character.
			if (text[0]=='@') {

				// is it a parameter?
				if (parameters.ContainsKey(text) && parameters[text] is int) {
					// Only an int parameter is accepted. For example, parameters["@Radius"] = 3
					// returns 3, while a float stored there is ignored and the NamedValue lookup
					// runs instead.
					return (int) parameters[text];
				}

				String xpath="/settings/NamedValues/NamedValue[@name=\""+text.Substring(1)+"\"]";
				// Also searches the standard base document when it is non-null. The value
				// attribute is parsed with the invariant culture.
				XmlNode node=document.SelectSingleNode(xpath);
				if (node==null) {
					if (baseSkinDocument!=null) {
						node=baseSkinDocument.SelectSingleNode(xpath);
					}
					if (node==null && standardBaseSkinDocument!=null) {
						node=standardBaseSkinDocument.SelectSingleNode(xpath);
					}
				}

				if (node==null) {
					GBPVR.Public.Logger.Error("Unable to find named value: "+xpath);
				} else {
					return float.Parse(node.Attributes.GetNamedItem("value").InnerText,  NumberFormatInfo.InvariantInfo);
				}
			}
			// This is reached for plain numbers, such as "2.5" giving 2.5. It is also reached for
			// an '@' name that matched nothing, in which case parsing the '@' text throws
			// FormatException after the error is logged.
			return float.Parse(text.Trim(), NumberFormatInfo.InvariantInfo);
		}


		public bool isNamedImageEmpty(String name) {
			String xpath="/settings/CompositeImages/CompositeImage[@name=\""+name+"\"]";
			XmlNode node=document.SelectSingleNode(xpath);
			if (node==null) {
				node=baseSkinDocument.SelectSingleNode(xpath);
			}
			if (node==null) {
                return true;
			}

			// if there are no child nodes, it's empty
			if (node.ChildNodes.Count == 0) {
				// A missing composite image and one with no child nodes both count as empty.
				return true;
			}
			
			// if there is just a DrawCommonImage Node, check the Common imageset to see is that is empty
			String commanImageName="";
			// Only the first element child decides the result; comments and whitespace nodes are
			// skipped by the type check. A first element of any kind other than DrawCommonImage
			// means the image is not empty.
			bool isEmpty=true;
			for (int i=0; i<node.ChildNodes.Count; i++) {
				XmlNode childNode=node.ChildNodes[i];
				if (childNode.GetType().ToString()=="System.Xml.XmlElement") {
					if (childNode.Name=="DrawCommonImage") {
						commanImageName=childNode.Attributes.GetNamedItem("name").InnerText;
						break;
					} else {
                        isEmpty=false;
						break;
					}
				}
			}

			// When the first element is DrawCommonImage, the referenced CommonImage is checked in
			// the same way, one level deep. If its first element is yet another DrawCommonImage,
			// that name is recorded but not followed, so the result stays true.
			if (isEmpty && commanImageName!="") {
				xpath="/settings/CommonImages/CommonImage[@name=\""+commanImageName+"\"]";
				node=document.SelectSingleNode(xpath);
				if (node==null) {
					node=baseSkinDocument.SelectSingleNode(xpath);
				}
				if (node==null) {
					return true;
				}

				// if there are no child nodes, it's empty
				if (node.ChildNodes.Count == 0) {
					return true;
				}
			
				for (int i=0; i<node.ChildNodes.Count; i++) {
					XmlNode childNode=node.ChildNodes[i];
					if (childNode.GetType().ToString()=="System.Xml.XmlElement") {
						if (childNode.Name=="DrawCommonImage") {
							commanImageName=childNode.Attributes.GetNamedItem("name").InnerText;
							break;
						} else {
							isEmpty=false;
							break;
						}
					}
				}

			}

			return isEmpty;
		}


		/// <summary>
		/// Builds a closed path of four straight edges and four quarter arcs of diameter 2 *
		/// radius, running clockwise from the top-left corner. The outline is stroked first and the
		/// fill painted afterwards, so the fill covers the inner half of the pen stroke.
		/// </summary>
		private void DrawRoundRect(System.Drawing.Graphics g, System.Drawing.Pen p, System.Drawing.Brush brush, float X, float Y, float width, float height, float radius)
		{
			GraphicsPath gp = new GraphicsPath();
 
			// Within one figure, GraphicsPath joins each new segment to the end of the previous
			// one. The outline stays continuous even where a line's end and the next arc's start
			// do not coincide.
			gp.AddLine(X + radius, Y,X + width - (radius * 2), Y);
			gp.AddArc(X + width - (radius * 2), Y, radius * 2, radius * 2, 270, 90);
			gp.AddLine(X + width, Y + radius, X + width, Y + height - (radius * 2));
			gp.AddArc(X + width - (radius * 2), Y + height - (radius * 2), radius *2, radius * 2, 0, 90);
			gp.AddLine(X + width - (radius * 2), Y + height, X + radius, Y + height);
			gp.AddArc(X, Y + height - (radius * 2), radius * 2, radius * 2, 90, 90);
			gp.AddLine(X, Y + height - (radius * 2), X, Y + radius);
			gp.AddArc(X, Y, radius * 2, radius * 2, 180, 90);
			gp.CloseFigure();
			g.DrawPath(p, gp);
			if (brush!=null) {
				g.FillPath(brush, gp);
			}
			gp.Dispose();
		}

		/// <summary>
		/// Draws into the given image in place and returns that same image. The only exception is
		/// when the name is not found, where a new placeholder bitmap is returned instead.
		/// </summary>
		public Image getNamedImage(Image image, String name, Hashtable parameters) {
			//find the image node in the XML
			return getNamedImage(image, name, parameters, null);
		}

		/// <summary>
		/// fromNode lets DrawCommonImage recurse with a CommonImage node, reusing the same drawing
		/// loop. Child elements are drawn in document order, so later elements paint over earlier
		/// ones.
		/// </summary>
		private Image getNamedImage(Image image, String name, Hashtable parameters, XmlNode fromNode) {
			String xpath="/settings/CompositeImages/CompositeImage[@name=\""+name+"\"]";
			XmlNode node=fromNode;
			if (node==null) {
				node=document.SelectSingleNode(xpath);
			}
			if (node==null) {
				node=baseSkinDocument.SelectSingleNode(xpath);
			}
			// The placeholder is a new 20x20 bitmap with a red X. The image passed in is left
			// untouched.
			if (node==null) {
				GBPVR.Public.Logger.Verbose("Unable to find named image: "+xpath);
				Image tempImage=new Bitmap(20, 20);
				System.Drawing.Graphics.FromImage(tempImage).DrawLine(Pens.Red, 0, 0, 20, 20);
				System.Drawing.Graphics.FromImage(tempImage).DrawLine(Pens.Red, 0, 20, 20, 0);
				return tempImage;
				
			}

			// Antialiasing is set once for the whole composite image, including nested common
			// images, which create their own Graphics on the same bitmap.
			Graphics g=Graphics.FromImage(image);
			g.SmoothingMode=SmoothingMode.AntiAlias;
			g.TextRenderingHint=System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;


			String resDirectory=resourceDirectory;

			// iterate through the child nodes and draw accordingly
			for (int i=0; i<node.ChildNodes.Count; i++) {
				// A visible attribute of "false" skips the element. An '@' reference whose
				// parameter is bool false or the string "false" also skips it. A reference with no
				// matching parameter leaves the element drawn.
				XmlNode childNode=node.ChildNodes[i];

				// check to see if this node even needs rendering
				if (childNode.Attributes!=null && childNode.Attributes.GetNamedItem("visible")!=null) {
					String visibility=childNode.Attributes.GetNamedItem("visible").InnerText;
					if (visibility=="false") {
						continue;
					} else if (visibility[0]=='@' && parameters.ContainsKey(visibility)) {
						if (parameters[visibility] is bool) {
							if (!((bool) parameters[visibility])) {
								continue;
							}
						} else if (parameters[visibility] is String && (String) parameters[visibility]=="false") {
							continue;
						}
					}
				}

				string loc="";
				string sizeStr="";
				string fillColor="";
				float x=0;
				float y=0;
				float sizeWi=0;
				float sizeHi=0;
				string alignment="";

				// Element names not listed below fall through the switch and draw nothing.
				switch (childNode.Name) {

					// The common image is drawn onto the same bitmap, with the same parameters, at
					// this point in the sequence. Its coordinates are therefore percentages of the
					// same image size.
					case "DrawCommonImage":
						// find the common image name
						name=childNode.Attributes.GetNamedItem("name").InnerText;
						xpath="/settings/CommonImages/CommonImage[@name=\""+name+"\"]";
						XmlNode node2=document.SelectSingleNode(xpath);
						if (node2==null) {
							if (baseSkinDocument!=null) {
								node2=baseSkinDocument.SelectSingleNode(xpath);
							}
							if (node2==null && standardBaseSkinDocument!=null) {
								node2=standardBaseSkinDocument.SelectSingleNode(xpath);
							}
						}

						if (node2==null) {
							GBPVR.Public.Logger.Error("Unable to find named value: "+xpath);
							continue;
						} else {
							// The returned reference is the same bitmap that was passed in, since
							// drawing happens in place.
							Image tempImage2=this.getNamedImage(image, "", parameters, node2);
							continue;
						}
					// Coordinates are percentages of the target image. For a 720x576 image, loc
					// "10,50" gives x = 72 and y = 288.
					case "DrawRect":
						// get location
						loc=childNode.Attributes.GetNamedItem("loc").InnerText;
						x=(((float) image.Width)/100)*float.Parse(loc.Substring(0, loc.IndexOf(",")).Trim(), NumberFormatInfo.InvariantInfo);
						y=(((float) image.Height)/100)*float.Parse(loc.Substring(loc.IndexOf(",")+1).Trim(), NumberFormatInfo.InvariantInfo);
						
						//get size
						sizeStr=childNode.Attributes.GetNamedItem("size").InnerText;
						sizeWi=(((float) image.Width)/100)*float.Parse(sizeStr.Substring(0, sizeStr.IndexOf(",")).Trim(), NumberFormatInfo.InvariantInfo);
						sizeHi=(((float) image.Height)/100)*float.Parse(sizeStr.Substring(sizeStr.IndexOf(",")+1).Trim(), NumberFormatInfo.InvariantInfo);
						
						//get the color
						fillColor=childNode.Attributes.GetNamedItem("fillColor").InnerText;
						// The exact text "Transparent" skips the fill; any other value goes
						// through getNamedColor. Only solid fills are supported here, not
						// gradients.
						if (fillColor!="Transparent") {
							Brush b=new System.Drawing.SolidBrush(this.getNamedColor(fillColor));
							g.FillRectangle(b, x, y, sizeWi, sizeHi);
							b.Dispose();
						}

						// The border is drawn after the fill so it sits on top. Its width is a
						// percentage of the image width, truncated to whole pixels; on a
						// 720-pixel-wide image, "0.5" gives 3.6, which becomes 3.
						if (childNode.Attributes.GetNamedItem("borderColor")!=null) {
							String rectBorderColor=childNode.Attributes.GetNamedItem("borderColor").InnerText;
							int rectBorderWidth = (int) (((float) image.Width)/100 * float.Parse(childNode.Attributes.GetNamedItem("borderWidth").InnerText, NumberFormatInfo.InvariantInfo));
							Pen rectBorderPen=new System.Drawing.Pen(this.getNamedColor(rectBorderColor), rectBorderWidth);
							g.DrawRectangle(rectBorderPen, x, y, sizeWi, sizeHi);
							rectBorderPen.Dispose();
						}
						continue;
					// Requires radius, borderWidth, borderColor and fillColor attributes. Both
					// colors may be "Mode:color1-color2" gradients, and radius and borderWidth may
					// be '@' parameters or named values.
					case "DrawRoundedRect":

						// get location
						loc=childNode.Attributes.GetNamedItem("loc").InnerText;
						x=(((float) image.Width)/100)*float.Parse(loc.Substring(0, loc.IndexOf(",")).Trim(), NumberFormatInfo.InvariantInfo);
						y=(((float) image.Height)/100)*float.Parse(loc.Substring(loc.IndexOf(",")+1).Trim(), NumberFormatInfo.InvariantInfo);
						
						//get size
						sizeStr=childNode.Attributes.GetNamedItem("size").InnerText;
						sizeWi=(((float) image.Width)/100)*float.Parse(sizeStr.Substring(0, sizeStr.IndexOf(",")).Trim(), NumberFormatInfo.InvariantInfo);
						sizeHi=(((float) image.Height)/100)*float.Parse(sizeStr.Substring(sizeStr.IndexOf(",")+1).Trim(), NumberFormatInfo.InvariantInfo);
						
						//get the color
						float radius=(((float) currentScreenSize.Height)/(100))*getNamedFloatValue(childNode.Attributes.GetNamedItem("radius").InnerText, parameters);

						// The radius is a percentage of this instance's screen height, not the
						// image height. With a screen height of 576, radius "2" gives 11.52
						// pixels.
						Brush fillBrush=null;
						Brush borderBrush=null;
						
						// The border width is a percentage of image width, truncated to an int. It
						// is used both for the pen and for enlarging the gradient rectangles
						// below.
						int borderWidth = (int) (((float) image.Width)/100 * getNamedFloatValue(childNode.Attributes.GetNamedItem("borderWidth").InnerText, parameters));
						String borderColor=childNode.Attributes.GetNamedItem("borderColor").InnerText;

						if (borderColor.IndexOf(":")!=(-1)) {
							LinearGradientMode gradientDirection=LinearGradientMode.Horizontal;
							if (borderColor.StartsWith("Vertical")) {
								gradientDirection=LinearGradientMode.Vertical;
							} else if (borderColor.StartsWith("ForwardDiagonal")) {
								gradientDirection=LinearGradientMode.ForwardDiagonal;
							} else if (borderColor.StartsWith("BackwardDiagonal")) {
								gradientDirection=LinearGradientMode.BackwardDiagonal;
							}
							string rest=borderColor.Substring(borderColor.IndexOf(":")+1);
							Color col1=this.getNamedColor(rest.Substring(0, rest.IndexOf("-")));
							Color col2=this.getNamedColor(borderColor.Substring(borderColor.IndexOf("-")+1));
							// The gradient covers the shape grown by borderWidth on every side, so
							// it spans the whole stroke. For x = 72, y = 288, size 144x57.6 and
							// border 3, the rectangle is (69, 285, 150, 63) after truncation.
							borderBrush=new LinearGradientBrush (new Rectangle((int) (x-borderWidth), (int) (y-borderWidth), (int) (sizeWi+(borderWidth*2)), (int) (sizeHi+(borderWidth*2))), col1, col2, gradientDirection);

						} else {
							// not a gradient brush
							borderBrush=new System.Drawing.SolidBrush(this.getNamedColor(borderColor));
						}
						
						fillColor=childNode.Attributes.GetNamedItem("fillColor").InnerText;
						if (fillColor.IndexOf(":")!=(-1)) {
							LinearGradientMode gradientDirection=LinearGradientMode.Horizontal;
							if (fillColor.StartsWith("Vertical")) {
								gradientDirection=LinearGradientMode.Vertical;
							} else if (fillColor.StartsWith("ForwardDiagonal")) {
								gradientDirection=LinearGradientMode.ForwardDiagonal;
							} else if (fillColor.StartsWith("BackwardDiagonal")) {
								gradientDirection=LinearGradientMode.BackwardDiagonal;
							}
							string rest=fillColor.Substring(fillColor.IndexOf(":")+1);
							Color col1=this.getNamedColor(rest.Substring(0, rest.IndexOf("-")));
							Color col2=this.getNamedColor(fillColor.Substring(fillColor.IndexOf("-")+1));
							fillBrush=new LinearGradientBrush (new Rectangle((int) (x-borderWidth), (int) (y-borderWidth), (int) (sizeWi+(borderWidth*2)), (int) (sizeHi+(borderWidth*2))), col1, col2, gradientDirection);

						} else {
							// not a gradient brush
							fillBrush=new System.Drawing.SolidBrush(this.getNamedColor(fillColor));
						}

						// The pen takes its color or gradient from the border brush. Pen and
						// brushes are built per element, so all three are disposed right after
						// drawing.
						Pen borderPen=new System.Drawing.Pen(borderBrush, borderWidth);
						this.DrawRoundRect(g, borderPen, fillBrush, x, y, sizeWi, sizeHi, radius);
						borderPen.Dispose();
						borderBrush.Dispose();
						fillBrush.Dispose();
						continue;
					// Both names share this branch. The outline variant additionally draws eight
					// offset copies in a border color before the main text.
					case "DrawTextWithOutline":
					case "DrawText":
						// get location
						loc=childNode.Attributes.GetNamedItem("loc").InnerText;
						x=(((float) image.Width)/100)*float.Parse(loc.Substring(0, loc.IndexOf(",")).Trim(), NumberFormatInfo.InvariantInfo);
						y=(((float) image.Height)/100)*float.Parse(loc.Substring(loc.IndexOf(",")+1).Trim(), NumberFormatInfo.InvariantInfo);
						
						//get size
						sizeStr=childNode.Attributes.GetNamedItem("size").InnerText;
						sizeWi=(((float) image.Width)/100)*float.Parse(sizeStr.Substring(0, sizeStr.IndexOf(",")).Trim(), NumberFormatInfo.InvariantInfo);
						sizeHi=(((float) image.Height)/100)*float.Parse(sizeStr.Substring(sizeStr.IndexOf(",")+1).Trim(), NumberFormatInfo.InvariantInfo);

						// get alignement
						alignment=childNode.Attributes.GetNamedItem("align").InnerText;
						// Horizontal align accepts "right" and "center" in any case, with anything
						// else giving left. Vertical alignment is top when valign is absent, and
						// center when valign is present but neither "top" nor "bottom".
						String drawText=childNode.Attributes.GetNamedItem("text").InnerText;

						StringFormat format=StringFormat.GenericDefault;
						format.Alignment=StringAlignment.Near;
						if (alignment.ToUpper()=="RIGHT") {
							format.Alignment=StringAlignment.Far;
						} else if (alignment.ToUpper()=="CENTER") {
							format.Alignment=StringAlignment.Center;
						}
						format.LineAlignment=StringAlignment.Near;
                        if (childNode.Attributes.GetNamedItem("valign")!=null) {
							String valign=childNode.Attributes.GetNamedItem("valign").InnerText;
							format.LineAlignment=StringAlignment.Center;
							if (valign.ToUpper()=="TOP") {
								format.LineAlignment=StringAlignment.Near;
							} else if (valign.ToUpper()=="BOTTOM") {
								format.LineAlignment=StringAlignment.Far;
							}
						}

                        bool doTranslation=true;

						// An '@' text with a matching parameter is replaced by that parameter's
						// value, which must be a string. Without a match, the literal '@' text is
						// drawn.
						if (drawText[0]=='@' && parameters.ContainsKey(drawText)) {
                            drawText=(string) parameters[drawText];
						}

						//get the text style
						String textStyle=childNode.Attributes.GetNamedItem("textStyle").InnerText;
						
						if (textStyle[0]=='@' && parameters.ContainsKey(textStyle)) {
							textStyle=(string) parameters[textStyle];
						}

						// Translation runs after parameter substitution, so parameter values are
						// translated too. They are also logged when translation logging is on.
						if (doTranslation) {
							drawText=getTranslation(drawText);
						}

						// text wrapping
						format.FormatFlags &= ~StringFormatFlags.LineLimit;
						
						// Clearing LineLimit lets a last line that only partly fits still be
						// drawn. A wrap value of "false" keeps each line on one row.
						if (childNode.Attributes.GetNamedItem("wrap")!=null && childNode.Attributes.GetNamedItem("wrap").InnerText=="false") {
                            format.FormatFlags |= StringFormatFlags.NoWrap;
						}

						// getNamedFont must run before the drop shadow check below, because it is
						// what fills dropShadowBrushCache for this style.
						Font f=this.getNamedFont(textStyle);
						// The outline copies are offset by outlineWidth in absolute pixels, not
						// percentages, in all eight directions. An outlined text style never gets
						// a drop shadow.
						if (childNode.Name=="DrawTextWithOutline") {
							String outlineColor=childNode.Attributes.GetNamedItem("borderColor").InnerText;
							SolidBrush outlineBrush=new SolidBrush(this.getNamedColor(outlineColor));
							int outlineWidth = int.Parse(childNode.Attributes.GetNamedItem("outlineWidth").InnerText);
                                 g.DrawString(drawText, f, outlineBrush, new RectangleF(x-outlineWidth,y-outlineWidth, sizeWi, sizeHi), format);
                                 g.DrawString(drawText, f, outlineBrush, new RectangleF(x,y-outlineWidth, sizeWi, sizeHi), format);
                                 g.DrawString(drawText, f, outlineBrush, new RectangleF(x+outlineWidth,y-outlineWidth, sizeWi, sizeHi), format);
                                 g.DrawString(drawText, f, outlineBrush, new RectangleF(x+outlineWidth,y, sizeWi, sizeHi), format);
                                 g.DrawString(drawText, f, outlineBrush, new RectangleF(x+outlineWidth,y+outlineWidth, sizeWi, sizeHi), format);
                                 g.DrawString(drawText, f, outlineBrush, new RectangleF(x,y+outlineWidth, sizeWi, sizeHi), format);
                                 g.DrawString(drawText, f, outlineBrush, new RectangleF(x-outlineWidth,y+outlineWidth, sizeWi, sizeHi), format);
                                 g.DrawString(drawText, f, outlineBrush, new RectangleF(x-outlineWidth,y, sizeWi, sizeHi), format);
						} else if (dropShadowBrushCache.Contains(textStyle)) {
                            // The shadow is offset a fixed 2 pixels right and down, drawn beneath
                            // the main text.
                            g.DrawString(drawText, f, (Brush) dropShadowBrushCache[textStyle], new RectangleF(x+2, y+2, sizeWi, sizeHi), format);
						}

                        // The main text goes on last, on top of any outline or shadow, using the
                        // style's cached font brush.
                        g.DrawString(drawText, f, getNamedFontBrush(textStyle), new RectangleF(x, y, sizeWi, sizeHi), format);

						continue;
					// The filename is either an '@' parameter holding an Image or a
					// GetImageCallback, or a file relative to the resource directory. An '@' name
					// with no matching parameter draws nothing.
					case "DrawImage":
						// get location
						loc=childNode.Attributes.GetNamedItem("loc").InnerText;
						x=(((float) image.Width)/100)*float.Parse(loc.Substring(0, loc.IndexOf(",")).Trim(), NumberFormatInfo.InvariantInfo);
						y=(((float) image.Height)/100)*float.Parse(loc.Substring(loc.IndexOf(",")+1).Trim(), NumberFormatInfo.InvariantInfo);
						
						//get size
						sizeStr=childNode.Attributes.GetNamedItem("size").InnerText;
						sizeWi=(((float) image.Width)/100)*float.Parse(sizeStr.Substring(0, sizeStr.IndexOf(",")).Trim(), NumberFormatInfo.InvariantInfo);
						sizeHi=(((float) image.Height)/100)*float.Parse(sizeStr.Substring(sizeStr.IndexOf(",")+1).Trim(), NumberFormatInfo.InvariantInfo);

						// fixed aspect ratio
						bool fixedAspect=false;
						// Only the exact text "true" turns on aspect-ratio fitting.
						if (childNode.Attributes.GetNamedItem("fixedAspectRatio")!=null && childNode.Attributes.GetNamedItem("fixedAspectRatio").InnerText=="true") {
							fixedAspect=true;
						}

						String filename=childNode.Attributes.GetNamedItem("filename").InnerText;

						if (filename[0]=='@') {
							// it's a parameter we need to get
							if (parameters.ContainsKey(filename)) {
								Image tempImage2=null;

								if (parameters.ContainsKey(filename) && parameters[filename] is Image) {
									tempImage2=(Image) parameters[filename];
								} else {
									try {
										if (parameters.ContainsKey(filename) && parameters[filename]!=null) {
											// The callback gets the element's truncated pixel
											// size. Errors from it are only logged, and the
											// element is then skipped.
											tempImage2=((GetImageCallback) parameters[filename]).GetImage(parameters, filename, (int) sizeWi, (int) sizeHi);
											if (tempImage2!=null) {
												if (tempImage2.Width<sizeWi || tempImage2.Height<sizeHi) {
													g.FillRectangle(Brushes.Transparent, new Rectangle((int) x, (int) y, (int) sizeWi, (int) sizeHi));
												}

											}
										}
									} catch (Exception ex) {
										GBPVR.Public.Logger.Verbose("Unexpected error get image from callback ("+filename+"): "+ex.ToString());
									}
								}

								if (tempImage2!=null) {
									try {
	                                    // fixed aspect ratio?
										if (fixedAspect) {
											// The image is fitted inside the box and centred. A
											// 400x300 image (ratio 0.75) in a 200x200 box becomes
											// 200x150 with a 25-pixel vertical offset.
											float ratio=((float) tempImage2.Height)/((float) tempImage2.Width);
											int width=(int) sizeWi;
											int height=(int) (sizeWi*ratio);

											// just in case, don't make the image too big
											if (height>sizeHi) {
												// When the height overflows, the image is scaled to
												// the box height instead. The same image in a
												// 200x100 box becomes 133x100, offset 33 pixels
												// horizontally.
												height=(int) sizeHi;
												width=(int) (height/ratio);
											}

											int xOffset=0;
											if (width<sizeWi) {
												xOffset=(int) ((sizeWi-width)/2);
											}

											int yOffset=0;
											if (height<sizeHi) {
												yOffset=(int) ((sizeHi-height)/2);
											}
											x=x+xOffset;
											y=y+yOffset;
											sizeWi=width;
											sizeHi=height;
										}

										if (tempImage2!=null ) {
											g.DrawImage(tempImage2, x, y, sizeWi, sizeHi);
										}


									} catch (Exception ex) {
										GBPVR.Public.Logger.Error("Unexpected error in DrawImage: "+ex.Message);
									}
								}
							}
						} else {
							// no parameters, just draw the image straight from file
							string cacheKey="FILE:"+filename;
							// Images loaded from file are cached under "FILE:" plus the filename
							// and reused on later calls. DisposeResources later disposes them.
							Image tempImage2=null;
							if (imageCache.ContainsKey(cacheKey)) {
								tempImage2=(Image) imageCache[cacheKey];
							} else {
								// The base directory is the folder of the skin XML actually
								// loaded, so a file taken from the default skin resolves its
								// images there.
								string filepath=(resDirectory+filename).Replace('\\', Path.DirectorySeparatorChar);
								GBPVR.Public.Logger.Verbose("Skinhelper loading image from file: "+filepath);
								if (!File.Exists(filepath)) {
									GBPVR.Public.Logger.Verbose("file not found");
									// A missing file is logged and the element is skipped; nothing
									// is cached for it, so the check repeats on the next render.
									continue;
								}
								// Reading the bytes into memory keeps the file itself free while
								// the decoded image stays in the cache.
								MemoryStream stream=new MemoryStream(File.ReadAllBytes(filepath));
								tempImage2=System.Drawing.Image.FromStream(stream);
								if (tempImage2 != null) {
									imageCache[cacheKey]=tempImage2;
								}
							}

                            // fixed aspect ratio?
							if (fixedAspect) {
								// Same fit-and-centre arithmetic as the parameter branch above.
								float ratio=((float) tempImage2.Height)/((float) tempImage2.Width);
								int width=(int) sizeWi;
								int height=(int) (sizeWi*ratio);
								// just in case, don't make the image too big
								if (height>sizeHi) {
									height=(int) sizeHi;
									width=(int) (height/ratio);
								}

								int xOffset=0;
								if (width<sizeWi) {
									xOffset=(int) ((sizeWi-width)/2);
								}

								int yOffset=0;
								if (height<sizeHi) {
									yOffset=(int) ((sizeHi-height)/2);
								}
								x=x+xOffset;
								y=y+yOffset;
								sizeWi=width;
								sizeHi=height;
							}
							if (tempImage2!=null) {
								g.DrawImage(tempImage2, x, y, sizeWi, sizeHi);
							}


						}

						continue;
				}

			}

			// Only this method's Graphics is disposed. The bitmap belongs to the caller and is
			// returned with everything drawn into it.
			g.Dispose();
			return image;
		}

		/// <summary>
		/// The starting screen size for new instances, used when SetCurrentScreenSize has not been
		/// called.
		/// </summary>
		private static Size defaultScreenSize=new Size(720, 576);
		private String filename;
		private Size currentScreenSize;
		/// <summary>
		/// The skin file's own document, always searched first.
		/// </summary>
		private XmlDocument document;
		/// <summary>
		/// The skin's baseskin.xml, searched second by most lookups.
		/// </summary>
		private XmlDocument baseSkinDocument;
		/// <summary>
		/// A third fallback document, consulted by some lookups only when it is non-null.
		/// </summary>
		private XmlDocument standardBaseSkinDocument;
		/// <summary>
		/// The folder of the loaded skin XML with a trailing backslash; image filenames are
		/// resolved relative to it.
		/// </summary>
		private String resourceDirectory="";

		// cache images loaded from file, so they can be disposed of later
		private Hashtable imageCache=new Hashtable();

		// cache font objects
		private Hashtable fontCache=new Hashtable();

		// cache brushes
		private Hashtable fontBrushCache=new Hashtable();

		// cache named brushes
		private Hashtable namedBrushCache=new Hashtable();

		// drop shadow cache
		private Hashtable dropShadowBrushCache=new Hashtable();

		// defaults
		private String defaultFontTypeFace="Courier";
		/// <summary>
		/// Used for text styles that lack a color attribute; the DefaultTextStyle does not override
		/// it.
		/// </summary>
		private String defaultFontColour="Red";
		private String defaultFontSize="8";
		private String defaultFontStyle="Bold";

		// translations
		private XmlDocument translationsDocument;
		/// <summary>
		/// Created together with translationsDocument. It maps each original text to its
		/// translation, including texts that translate to themselves.
		/// </summary>
		private Hashtable translations=null;
		/// <summary>
		/// Relative name resolved against the working directory; it can be changed through
		/// setDefaultLanguageFile.
		/// </summary>
		private static String defaultTranslationFile="language.xml";

		// logging translations
		static private StreamWriter translationLogWriter=null;
		/// <summary>
		/// Per instance; a failure to open the shared log clears only this flag.
		/// </summary>
		private bool logTranslations;
		/// <summary>
		/// Static, so a text is logged once per process across all instances.
		/// </summary>
		private static ArrayList knownTranslationsList=new ArrayList();

		// skin path info
		private static String defaultSkinDirectory="Blue\\";
		/// <summary>
		/// Must be set through setSkinDirectories before construction. A null value concatenates as
		/// an empty string, which makes the skin paths relative.
		/// </summary>
		static private String skinRoot;
		/// <summary>
		/// Also set by setSkinDirectories, always ending in a backslash.
		/// </summary>
		static private String currentSkinDirectory;

		// animation flag
		static bool animate=true;

		// font divisor; different sized used for different resolutions 
		static float fontDivisor=400F;

		// animation
		static long animationTimerFrequency=0;
		/// <summary>
		/// Static cache of animation types by name, shared by every instance.
		/// </summary>
		static Hashtable animationType=new Hashtable();

	}
	
}
