/*
 * Gives C# code typed access to entries in the running WPF application's resource dictionary, so
 * layout sizes, margins, corner radii, font sizes, vector icons and brushes can be read, and most
 * of them replaced, without repeating string keys. Each property getter goes through the generic
 * xKey, which looks the key up in Application.Current.Resources and hands the result to the CastTo
 * extension. Each setter skips xKey and writes straight into the same dictionary, so a later read
 * returns the new entry. Nothing is cached, so every read does a fresh dictionary lookup, and all
 * members need a live Application instance.
 */
using System.Windows;
using System.Windows.Media;

namespace dradetra.Util.ExtensionMethods
{
    /// <summary>
    /// Static holder with no fields of its own; all of its state lives in
    /// Application.Current.Resources, so any code that edits that dictionary changes what these
    /// members return.
    /// </summary>
    internal static class ResourcesApp
    {
        /// <summary>
        /// Untyped lookup: returns whatever the dictionary stores under the key, with no
        /// conversion. In WPF the ResourceDictionary indexer returns null for a missing key instead
        /// of throwing, so callers must handle a null result themselves.
        /// </summary>
        public static object xKey(string key)
        {
            // The indexer searches the application dictionary's own entries first and then its
            // merged dictionaries, so a key defined in a theme file is found here too.
            // Application.Current is null when no Application object exists, for example in a
            // plain unit test, and this line then throws.
            return Application.Current.Resources[key];
        }
        /// <summary>
        /// Typed lookup that every property getter below uses. The key text must match the x:Key
        /// exactly, including spaces, brackets and case, or the lookup yields null.
        /// </summary>
        public static T xKey<T>(string key)
        {
            // The raw entry, possibly null for a missing key, is passed to the CastTo extension,
            // so how a missing or wrongly typed entry is handled for value types such as double or
            // Thickness is decided there rather than here.
            return Application.Current.Resources[key].CastTo<T>();
        }
        #region Const
        /// <summary>
        /// Pattern shared by every read-write property in this region: the getter calls
        /// xKey&lt;T&gt; with the key, and the setter boxes the value and stores it under the same
        /// key. For example, setting WidthApp to 1200 puts a boxed double 1200 under "WidthApp",
        /// and the next read of WidthApp fetches that entry again and passes it through CastTo. The
        /// property name and the key string are written out separately on each line, so renaming
        /// one does not rename the other.
        /// </summary>
        internal static double WidthApp { get => xKey<double>("WidthApp"); set => Application.Current.Resources["WidthApp"] = value; }
        internal static double HeightApp { get => xKey<double>("HeightApp"); set => Application.Current.Resources["HeightApp"] = value; }
        /// <summary>
        /// A setter writes only to the top-level application dictionary. If the original value came
        /// from a merged dictionary, the new top-level entry shadows it, because WPF checks a
        /// dictionary's own entries before its merged ones.
        /// </summary>
        internal static double WidthLeftDrawer { get => xKey<double>("WidthLeftDrawer"); set => Application.Current.Resources["WidthLeftDrawer"] = value; }
        /// <summary>
        /// Thickness is a struct, so the stored entry is boxed. Changing a returned Thickness
        /// changes only the caller's copy; to change the resource, assign the whole value through
        /// the setter.
        /// </summary>
        internal static Thickness MarginLeftDrawer { get => xKey<Thickness>("MarginLeftDrawer"); set => Application.Current.Resources["MarginLeftDrawer"] = value; }
        internal static double HeightCountryMenu { get => xKey<double>("HeightCountryMenu"); set => Application.Current.Resources["HeightCountryMenu"] = value; }
        internal static Thickness MarginCountryMenu { get => xKey<Thickness>("MarginCountryMenu"); set => Application.Current.Resources["MarginCountryMenu"] = value; }
        /// <summary>
        /// Typed as GridLength rather than double, so it must be assigned a GridLength such as new
        /// GridLength(40) and not a plain number. Grid row or column definitions that bind it with
        /// DynamicResource pick up a new value, while StaticResource references keep the value they
        /// resolved when loaded.
        /// </summary>
        internal static GridLength HeightTitleBar { get => xKey<GridLength>("HeightTitleBar"); set => Application.Current.Resources["HeightTitleBar"] = value; }
        /// <summary>
        /// The key uses parentheses and a space, "Point(30 30)", while the property name uses an
        /// underscore. The numbers in the key are only part of its name; the stored Point is
        /// whatever the dictionary holds, and a setter can replace it with a different point under
        /// the same key.
        /// </summary>
        internal static Point Point30_30 { get => xKey<Point>("Point(30 30)"); set => Application.Current.Resources["Point(30 30)"] = value; }
        /// <summary>
        /// Corner radius group: each property reads and writes one CornerRadius entry. Values of
        /// this type need a CornerRadius when assigned; a boxed double stored under one of these
        /// keys would then reach CastTo with the wrong type.
        /// </summary>
        internal static CornerRadius CornerRadiusApp { get => xKey<CornerRadius>("CornerRadiusApp"); set => Application.Current.Resources["CornerRadiusApp"] = value; }
        internal static CornerRadius CornerRadius4 { get => xKey<CornerRadius>("CornerRadius4"); set => Application.Current.Resources["CornerRadius4"] = value; }
        internal static CornerRadius CornerRadius6 { get => xKey<CornerRadius>("CornerRadius6"); set => Application.Current.Resources["CornerRadius6"] = value; }
        internal static CornerRadius CornerRadius28 { get => xKey<CornerRadius>("CornerRadius28"); set => Application.Current.Resources["CornerRadius28"] = value; }
        internal static CornerRadius CornerRadiusLeftDrawer { get => xKey<CornerRadius>("CornerRadiusLeftDrawer"); set => Application.Current.Resources["CornerRadiusLeftDrawer"] = value; }
        /// <summary>
        /// The directional names such as TopLeft, TopRight and Bottom are only key names; which
        /// corners the stored CornerRadius actually rounds depends on the value in the dictionary.
        /// </summary>
        internal static CornerRadius CornerRadiusTopLeft { get => xKey<CornerRadius>("CornerRadiusTopLeft"); set => Application.Current.Resources["CornerRadiusTopLeft"] = value; }
        internal static CornerRadius CornerRadiusTopRight { get => xKey<CornerRadius>("CornerRadiusTopRight"); set => Application.Current.Resources["CornerRadiusTopRight"] = value; }
        internal static CornerRadius CornerRadiusBottom { get => xKey<CornerRadius>("CornerRadiusBottom"); set => Application.Current.Resources["CornerRadiusBottom"] = value; }
        internal static CornerRadius CornerRadiusTopRightBtn { get => xKey<CornerRadius>("CornerRadiusTopRightBtn"); set => Application.Current.Resources["CornerRadiusTopRightBtn"] = value; }
        internal static CornerRadius CornerRadiusTopLeftBtn { get => xKey<CornerRadius>("CornerRadiusTopLeftBtn"); set => Application.Current.Resources["CornerRadiusTopLeftBtn"] = value; }
        /// <summary>
        /// Size group of double entries, one key per name, e.g. Size100 reads "Size100". As with
        /// every key here, the number is part of the name and not a guaranteed value, so after a
        /// setter stores 120 under "Size100", Size100 returns that entry even though its name still
        /// says 100.
        /// </summary>
        internal static double Size1 { get => xKey<double>("Size1"); set => Application.Current.Resources["Size1"] = value; }
        internal static double Size4 { get => xKey<double>("Size4"); set => Application.Current.Resources["Size4"] = value; }
        internal static double Size8 { get => xKey<double>("Size8"); set => Application.Current.Resources["Size8"] = value; }
        internal static double Size10 { get => xKey<double>("Size10"); set => Application.Current.Resources["Size10"] = value; }
        internal static double Size14 { get => xKey<double>("Size14"); set => Application.Current.Resources["Size14"] = value; }
        internal static double Size16 { get => xKey<double>("Size16"); set => Application.Current.Resources["Size16"] = value; }
        internal static double Size20 { get => xKey<double>("Size20"); set => Application.Current.Resources["Size20"] = value; }
        internal static double Size24 { get => xKey<double>("Size24"); set => Application.Current.Resources["Size24"] = value; }
        internal static double Size25 { get => xKey<double>("Size25"); set => Application.Current.Resources["Size25"] = value; }
        internal static double Size26 { get => xKey<double>("Size26"); set => Application.Current.Resources["Size26"] = value; }
        internal static double Size30 { get => xKey<double>("Size30"); set => Application.Current.Resources["Size30"] = value; }
        internal static double Size36 { get => xKey<double>("Size36"); set => Application.Current.Resources["Size36"] = value; }
        /// <summary>
        /// Keys in this group are independent entries, so changing Size40 does not change Size46 or
        /// any other size derived by hand from it.
        /// </summary>
        internal static double Size40 { get => xKey<double>("Size40"); set => Application.Current.Resources["Size40"] = value; }
        internal static double Size46 { get => xKey<double>("Size46"); set => Application.Current.Resources["Size46"] = value; }
        internal static double Size50 { get => xKey<double>("Size50"); set => Application.Current.Resources["Size50"] = value; }
        internal static double Size56 { get => xKey<double>("Size56"); set => Application.Current.Resources["Size56"] = value; }
        internal static double Size60 { get => xKey<double>("Size60"); set => Application.Current.Resources["Size60"] = value; }
        internal static double Size70 { get => xKey<double>("Size70"); set => Application.Current.Resources["Size70"] = value; }
        internal static double Size80 { get => xKey<double>("Size80"); set => Application.Current.Resources["Size80"] = value; }
        internal static double Size90 { get => xKey<double>("Size90"); set => Application.Current.Resources["Size90"] = value; }
        internal static double Size100 { get => xKey<double>("Size100"); set => Application.Current.Resources["Size100"] = value; }
        internal static double Size120 { get => xKey<double>("Size120"); set => Application.Current.Resources["Size120"] = value; }
        internal static double Size150 { get => xKey<double>("Size150"); set => Application.Current.Resources["Size150"] = value; }
        internal static double Size160 { get => xKey<double>("Size160"); set => Application.Current.Resources["Size160"] = value; }
        internal static double Size180 { get => xKey<double>("Size180"); set => Application.Current.Resources["Size180"] = value; }
        internal static double Size200 { get => xKey<double>("Size200"); set => Application.Current.Resources["Size200"] = value; }
        internal static double Size210 { get => xKey<double>("Size210"); set => Application.Current.Resources["Size210"] = value; }
        internal static double Size220 { get => xKey<double>("Size220"); set => Application.Current.Resources["Size220"] = value; }
        internal static double Size260 { get => xKey<double>("Size260"); set => Application.Current.Resources["Size260"] = value; }
        internal static double Size300 { get => xKey<double>("Size300"); set => Application.Current.Resources["Size300"] = value; }
        internal static double Size320 { get => xKey<double>("Size320"); set => Application.Current.Resources["Size320"] = value; }
        /// <summary>
        /// Thickness group: keys are written as "Thickness[...]" with space-separated numbers, and
        /// the property name replaces each space with an underscore, e.g. Thickness0_10_0_0 reads
        /// "Thickness[0 10 0 0]". Two-number and one-number keys such as "Thickness[30 10]" or
        /// "Thickness[10]" are different strings from their four-number forms, so each is a
        /// separate entry.
        /// </summary>
        internal static Thickness Thickness0_10_0_0 { get => xKey<Thickness>("Thickness[0 10 0 0]"); set => Application.Current.Resources["Thickness[0 10 0 0]"] = value; }
        internal static Thickness Thickness0_20_0_0 { get => xKey<Thickness>("Thickness[0 20 0 0]"); set => Application.Current.Resources["Thickness[0 20 0 0]"] = value; }
        internal static Thickness Thickness0_0_40_0 { get => xKey<Thickness>("Thickness[0 0 40 0]"); set => Application.Current.Resources["Thickness[0 0 40 0]"] = value; }
        internal static Thickness Thickness30_10 { get => xKey<Thickness>("Thickness[30 10]"); set => Application.Current.Resources["Thickness[30 10]"] = value; }
        internal static Thickness Thickness0_10 { get => xKey<Thickness>("Thickness[0 10]"); set => Application.Current.Resources["Thickness[0 10]"] = value; }
        /// <summary>
        /// The key holds a decimal, "Thickness[0 0 0 0.5]", while the property name drops the point
        /// and writes 05; a maintainer searching the XAML by property name will not find "05"
        /// there.
        /// </summary>
        internal static Thickness Thickness0_0_0_05 { get => xKey<Thickness>("Thickness[0 0 0 0.5]"); set => Application.Current.Resources["Thickness[0 0 0 0.5]"] = value; }
        internal static Thickness Thickness0_0_10_0 { get => xKey<Thickness>("Thickness[0 0 10 0]"); set => Application.Current.Resources["Thickness[0 0 10 0]"] = value; }
        internal static Thickness Thickness30_0 { get => xKey<Thickness>("Thickness[30 0]"); set => Application.Current.Resources["Thickness[30 0]"] = value; }
        internal static Thickness Thickness20_0 { get => xKey<Thickness>("Thickness[20 0]"); set => Application.Current.Resources["Thickness[20 0]"] = value; }
        internal static Thickness Thickness2_0 { get => xKey<Thickness>("Thickness[2 0]"); set => Application.Current.Resources["Thickness[2 0]"] = value; }
        internal static Thickness Thickness5_0 { get => xKey<Thickness>("Thickness[5 0]"); set => Application.Current.Resources["Thickness[5 0]"] = value; }
        internal static Thickness Thickness10_0 { get => xKey<Thickness>("Thickness[10 0]"); set => Application.Current.Resources["Thickness[10 0]"] = value; }
        /// <summary>
        /// The larger thickness keys in this group follow the same read and write path as the small
        /// ones; only the key string differs, and a typo in it produces a lookup miss rather than a
        /// compile error.
        /// </summary>
        internal static Thickness Thickness110_110_110_160 { get => xKey<Thickness>("Thickness[110 110 110 160]"); set => Application.Current.Resources["Thickness[110 110 110 160]"] = value; }
        internal static Thickness Thickness0_160_0_0 { get => xKey<Thickness>("Thickness[0 160 0 0]"); set => Application.Current.Resources["Thickness[0 160 0 0]"] = value; }
        internal static Thickness Thickness40_30_30_0 { get => xKey<Thickness>("Thickness[40 30 30 0]"); set => Application.Current.Resources["Thickness[40 30 30 0]"] = value; }
        /// <summary>
        /// Keys such as "Thickness[10]", "Thickness[2]" and "Thickness[20]" hold one number in
        /// brackets, so their text differs from any two- or four-number key even where the numbers
        /// repeat.
        /// </summary>
        internal static Thickness Thickness10 { get => xKey<Thickness>("Thickness[10]"); set => Application.Current.Resources["Thickness[10]"] = value; }
        internal static Thickness Thickness50_10 { get => xKey<Thickness>("Thickness[50 10]"); set => Application.Current.Resources["Thickness[50 10]"] = value; }
        internal static Thickness Thickness5_3_0_3 { get => xKey<Thickness>("Thickness[5 3 0 3]"); set => Application.Current.Resources["Thickness[5 3 0 3]"] = value; }
        internal static Thickness Thickness2 { get => xKey<Thickness>("Thickness[2]"); set => Application.Current.Resources["Thickness[2]"] = value; }
        internal static Thickness Thickness20 { get => xKey<Thickness>("Thickness[20]"); set => Application.Current.Resources["Thickness[20]"] = value; }
        internal static Thickness Thickness0_2 { get => xKey<Thickness>("Thickness[0 2]"); set => Application.Current.Resources["Thickness[0 2]"] = value; }
        internal static Thickness Thickness12 { get => xKey<Thickness>("Thickness[12]"); set => Application.Current.Resources["Thickness[12]"] = value; }
        internal static Thickness Thickness30_180_30_170 { get => xKey<Thickness>("Thickness[30 180 30 170]"); set => Application.Current.Resources["Thickness[30 180 30 170]"] = value; }
        /// <summary>
        /// Replacing any of these margins at runtime affects only elements that bind the key with
        /// DynamicResource; StaticResource uses keep the value they resolved when loaded.
        /// </summary>
        internal static Thickness Thickness200_400_200_400 { get => xKey<Thickness>("Thickness[200 400 200 400]"); set => Application.Current.Resources["Thickness[200 400 200 400]"] = value; }
        internal static Thickness Thickness10_0_10_10 { get => xKey<Thickness>("Thickness[10 0 10 10]"); set => Application.Current.Resources["Thickness[10 0 10 10]"] = value; }
        internal static Thickness Thickness20_10 { get => xKey<Thickness>("Thickness[20 10]"); set => Application.Current.Resources["Thickness[20 10]"] = value; }
        internal static Thickness Thickness0_0_0_20 { get => xKey<Thickness>("Thickness[0 0 0 20]"); set => Application.Current.Resources["Thickness[0 0 0 20]"] = value; }
        internal static Thickness Thickness30_260_30_300 { get => xKey<Thickness>("Thickness[30 260 30 300]"); set => Application.Current.Resources["Thickness[30 260 30 300]"] = value; }
        internal static Thickness Thickness30_180_30_240 { get => xKey<Thickness>("Thickness[30 180 30 240]"); set => Application.Current.Resources["Thickness[30 180 30 240]"] = value; }
        internal static Thickness Thickness30_260_30_330 { get => xKey<Thickness>("Thickness[30 260 30 330]"); set => Application.Current.Resources["Thickness[30 260 30 330]"] = value; }
        internal static Thickness Thickness10_20 { get => xKey<Thickness>("Thickness[10 20]"); set => Application.Current.Resources["Thickness[10 20]"] = value; }
        internal static Thickness Thickness20_60 { get => xKey<Thickness>("Thickness[20 60]"); set => Application.Current.Resources["Thickness[20 60]"] = value; }
        internal static Thickness Thickness0_60 { get => xKey<Thickness>("Thickness[0 60]"); set => Application.Current.Resources["Thickness[0 60]"] = value; }
        internal static Thickness Thickness0_20 { get => xKey<Thickness>("Thickness[0 20]"); set => Application.Current.Resources["Thickness[0 20]"] = value; }
        internal static Thickness Thickness20_0_0_0 { get => xKey<Thickness>("Thickness[20 0 0 0]"); set => Application.Current.Resources["Thickness[20 0 0 0]"] = value; }
        internal static Thickness Thickness0_16 { get => xKey<Thickness>("Thickness[0 16]"); set => Application.Current.Resources["Thickness[0 16]"] = value; }
        internal static Thickness Thickness20_60_20_20 { get => xKey<Thickness>("Thickness[20 60 20 20]"); set => Application.Current.Resources["Thickness[20 60 20 20]"] = value; }
        /// <summary>
        /// Property names and keys must be kept in step by hand; if either drifts, the getter
        /// silently looks up a different or missing entry.
        /// </summary>
        internal static Thickness Thickness90_140_90_90 { get => xKey<Thickness>("Thickness[90 140 90 90]"); set => Application.Current.Resources["Thickness[90 140 90 90]"] = value; }
        internal static Thickness Thickness0_16_0_18 { get => xKey<Thickness>("Thickness[0 16 0 18]"); set => Application.Current.Resources["Thickness[0 16 0 18]"] = value; }
        internal static Thickness Thickness0_50_0_0 { get => xKey<Thickness>("Thickness[0 50 0 0]"); set => Application.Current.Resources["Thickness[0 50 0 0]"] = value; }
        internal static Thickness Thickness30_0_10_0 { get => xKey<Thickness>("Thickness[30 0 10 0]"); set => Application.Current.Resources["Thickness[30 0 10 0]"] = value; }
        internal static Thickness Thickness6 { get => xKey<Thickness>("Thickness[6]"); set => Application.Current.Resources["Thickness[6]"] = value; }
        internal static Thickness Thickness20_8 { get => xKey<Thickness>("Thickness[20 8]"); set => Application.Current.Resources["Thickness[20 8]"] = value; }
        internal static Thickness Thickness0_80_0_0 { get => xKey<Thickness>("Thickness[0 80 0 0]"); set => Application.Current.Resources["Thickness[0 80 0 0]"] = value; }
        internal static Thickness Thickness15_0_15_50 { get => xKey<Thickness>("Thickness[15 0 15 50]"); set => Application.Current.Resources["Thickness[15 0 15 50]"] = value; }
        internal static Thickness Thickness10_0_10_220 { get => xKey<Thickness>("Thickness[10 0 10 220]"); set => Application.Current.Resources["Thickness[10 0 10 220]"] = value; }
        internal static Thickness Thickness15_0 { get => xKey<Thickness>("Thickness[15 0]"); set => Application.Current.Resources["Thickness[15 0]"] = value; }
        internal static Thickness Thickness20_40 { get => xKey<Thickness>("Thickness[20 40]"); set => Application.Current.Resources["Thickness[20 40]"] = value; }
        internal static Thickness Thickness30_260_30_240 { get => xKey<Thickness>("Thickness[30 260 30 240]"); set => Application.Current.Resources["Thickness[30 260 30 240]"] = value; }
        internal static Thickness Thickness0_0_0_140 { get => xKey<Thickness>("Thickness[0 0 0 140]"); set => Application.Current.Resources["Thickness[0 0 0 140]"] = value; }
        internal static Thickness Thickness30_0_0_0 { get => xKey<Thickness>("Thickness[30 0 0 0]"); set => Application.Current.Resources["Thickness[30 0 0 0]"] = value; }
        internal static Thickness Thickness0_0_30_0 { get => xKey<Thickness>("Thickness[0 0 30 0]"); set => Application.Current.Resources["Thickness[0 0 30 0]"] = value; }
        /// <summary>
        /// Last of the Thickness group; all of them use the same Thickness struct, so a setter must
        /// be given a Thickness value.
        /// </summary>
        internal static Thickness Thickness8_0_0_0 { get => xKey<Thickness>("Thickness[8 0 0 0]"); set => Application.Current.Resources["Thickness[8 0 0 0]"] = value; }
        /// <summary>
        /// Font size group: double entries, so a setter takes a plain number and the key is "Font"
        /// followed by the number in the name, e.g. Font14 reads "Font14". The number is part of
        /// the key, not a checked size.
        /// </summary>
        internal static double Font8 { get => xKey<double>("Font8"); set => Application.Current.Resources["Font8"] = value; }
        internal static double Font10 { get => xKey<double>("Font10"); set => Application.Current.Resources["Font10"] = value; }
        internal static double Font11 { get => xKey<double>("Font11"); set => Application.Current.Resources["Font11"] = value; }
        internal static double Font12 { get => xKey<double>("Font12"); set => Application.Current.Resources["Font12"] = value; }
        internal static double Font14 { get => xKey<double>("Font14"); set => Application.Current.Resources["Font14"] = value; }
        internal static double Font16 { get => xKey<double>("Font16"); set => Application.Current.Resources["Font16"] = value; }
        internal static double Font18 { get => xKey<double>("Font18"); set => Application.Current.Resources["Font18"] = value; }
        internal static double Font20 { get => xKey<double>("Font20"); set => Application.Current.Resources["Font20"] = value; }
        internal static double Font22 { get => xKey<double>("Font22"); set => Application.Current.Resources["Font22"] = value; }
        /// <summary>
        /// Font23 follows the same pattern as its neighbours; its key is "Font23" and it holds an
        /// entry of its own.
        /// </summary>
        internal static double Font23 { get => xKey<double>("Font23"); set => Application.Current.Resources["Font23"] = value; }
        internal static double Font24 { get => xKey<double>("Font24"); set => Application.Current.Resources["Font24"] = value; }
        internal static double Font26 { get => xKey<double>("Font26"); set => Application.Current.Resources["Font26"] = value; }
        /// <summary>
        /// Icon group of DrawingImage entries, a reference type, so the getter returns the object
        /// found under the key after CastTo rather than a struct copy, and a setter must supply a
        /// DrawingImage.
        /// </summary>
        internal static DrawingImage ProfileDrawingImage { get => xKey<DrawingImage>("ProfileDrawingImage"); set => Application.Current.Resources["ProfileDrawingImage"] = value; }
        internal static DrawingImage Change_PasswordDrawingImage { get => xKey<DrawingImage>("Change_PasswordDrawingImage"); set => Application.Current.Resources["Change_PasswordDrawingImage"] = value; }
        /// <summary>
        /// Keys here differ only by case, underscores or a "dark_" prefix, e.g.
        /// "settingsDrawingImage", "settings_DrawingImage" and "dark_settings_DrawingImage" are
        /// three distinct entries; string keys are compared exactly, so the wrong spelling finds a
        /// different icon or nothing.
        /// </summary>
        internal static DrawingImage settingsDrawingImage { get => xKey<DrawingImage>("settingsDrawingImage"); set => Application.Current.Resources["settingsDrawingImage"] = value; }
        internal static DrawingImage settings_DrawingImage { get => xKey<DrawingImage>("settings_DrawingImage"); set => Application.Current.Resources["settings_DrawingImage"] = value; }
        internal static DrawingImage dark_settings_DrawingImage { get => xKey<DrawingImage>("dark_settings_DrawingImage"); set => Application.Current.Resources["dark_settings_DrawingImage"] = value; }
        /// <summary>
        /// Same pattern as the settings icons: "Terms_of_serviceDrawingImage",
        /// "term_of_service_DrawingImage" and "dark_term_of_service_DrawingImage" are three
        /// separate keys, and the singular "term" in two of them is part of the key text.
        /// </summary>
        internal static DrawingImage Terms_of_serviceDrawingImage { get => xKey<DrawingImage>("Terms_of_serviceDrawingImage"); set => Application.Current.Resources["Terms_of_serviceDrawingImage"] = value; }
        internal static DrawingImage term_of_service_DrawingImage { get => xKey<DrawingImage>("term_of_service_DrawingImage"); set => Application.Current.Resources["term_of_service_DrawingImage"] = value; }
        internal static DrawingImage dark_term_of_service_DrawingImage { get => xKey<DrawingImage>("dark_term_of_service_DrawingImage"); set => Application.Current.Resources["dark_term_of_service_DrawingImage"] = value; }
        internal static DrawingImage Privacy_PolicyDrawingImage { get => xKey<DrawingImage>("Privacy_PolicyDrawingImage"); set => Application.Current.Resources["Privacy_PolicyDrawingImage"] = value; }
        internal static DrawingImage privacy_policy_DrawingImage { get => xKey<DrawingImage>("privacy_policy_DrawingImage"); set => Application.Current.Resources["privacy_policy_DrawingImage"] = value; }
        internal static DrawingImage dark_privacy_policy_DrawingImage { get => xKey<DrawingImage>("dark_privacy_policy_DrawingImage"); set => Application.Current.Resources["dark_privacy_policy_DrawingImage"] = value; }
        /// <summary>
        /// The follow-us keys use the same three-way naming: the plain, underscore-suffixed and
        /// "dark_" forms are each looked up on their own.
        /// </summary>
        internal static DrawingImage Follow_usDrawingImage { get => xKey<DrawingImage>("Follow_usDrawingImage"); set => Application.Current.Resources["Follow_usDrawingImage"] = value; }
        internal static DrawingImage follow_us_DrawingImage { get => xKey<DrawingImage>("follow_us_DrawingImage"); set => Application.Current.Resources["follow_us_DrawingImage"] = value; }
        internal static DrawingImage dark_follow_us_DrawingImage { get => xKey<DrawingImage>("dark_follow_us_DrawingImage"); set => Application.Current.Resources["dark_follow_us_DrawingImage"] = value; }
        internal static DrawingImage FeedbackDrawingImage { get => xKey<DrawingImage>("FeedbackDrawingImage"); set => Application.Current.Resources["FeedbackDrawingImage"] = value; }
        internal static DrawingImage feedback_DrawingImage { get => xKey<DrawingImage>("feedback_DrawingImage"); set => Application.Current.Resources["feedback_DrawingImage"] = value; }
        internal static DrawingImage dark_feedback_DrawingImage { get => xKey<DrawingImage>("dark_feedback_DrawingImage"); set => Application.Current.Resources["dark_feedback_DrawingImage"] = value; }
        /// <summary>
        /// premium_DrawingImage has one key only, with no plain or "dark_" counterpart among these
        /// properties.
        /// </summary>
        internal static DrawingImage premium_DrawingImage { get => xKey<DrawingImage>("premium_DrawingImage"); set => Application.Current.Resources["premium_DrawingImage"] = value; }
        internal static DrawingImage LogoutDrawingImage { get => xKey<DrawingImage>("LogoutDrawingImage"); set => Application.Current.Resources["LogoutDrawingImage"] = value; }
        /// <summary>
        /// Brush group is read-only: these properties have only a getter, so replacing a brush
        /// means writing to Application.Current.Resources directly under the same key. The return
        /// type is the abstract Brush, so callers need no knowledge of whether the stored brush is
        /// solid or gradient.
        /// </summary>
        internal static Brush RedApp => xKey<Brush>("RedApp");
        internal static Brush LightRedApp => xKey<Brush>("LightRedApp");
        internal static Brush GreenApp => xKey<Brush>("GreenApp");
        internal static Brush LightGreenApp => xKey<Brush>("LightGreenApp");
        internal static Brush BlueApp => xKey<Brush>("BlueApp");
        internal static Brush LightBlueApp => xKey<Brush>("LightBlueApp");
        /// <summary>
        /// The signal brushes are looked up by key on every read, so code that keeps a reference
        /// keeps the brush it got and does not see a later replacement of the entry.
        /// </summary>
        internal static Brush RedSignal => xKey<Brush>("RedSignal");
        internal static Brush YellowSignal => xKey<Brush>("YellowSignal");
        internal static Brush GreenSignal => xKey<Brush>("GreenSignal");
        internal static Brush GlassWhiteApp => xKey<Brush>("GlassWhiteApp");
        internal static Brush NewGreen => xKey<Brush>("NewGreen");
        /// <summary>
        /// These three are typed as LinearGradientBrush, so the entry under each key has to be that
        /// type for the cast to succeed; a solid brush stored under one of these keys reaches
        /// CastTo with a mismatched type, and the outcome is decided there.
        /// </summary>
        internal static LinearGradientBrush VPNUnConnectButtonBackground => xKey<LinearGradientBrush>("VPNUnConnectButtonBackground");
        internal static LinearGradientBrush VPNConnectingButtonBackground => xKey<LinearGradientBrush>("VPNConnectingButtonBackground");
        internal static LinearGradientBrush VPNConnectButtonBackground => xKey<LinearGradientBrush>("VPNConnectButtonBackground");

        #endregion
    }
}
