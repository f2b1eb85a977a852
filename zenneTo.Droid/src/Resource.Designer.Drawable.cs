// The part of the Android resource designer (Resource.designer.cs, which aapt and Xamarin.Android generate) that
// Resource.Designer.cs lacks: the ids of the drawables in Resources/drawable (numbered by hand, in name order) and the
// declarations of the Styleable arrays Resource.Designer.cs assigns.
namespace zenneTo
{
	public partial class Resource
	{
		/// <summary>
		/// Nested and not partial, so no other part of Resource can also declare Drawable. Its ids
		/// are consts, and a const value is inlined wherever it is used, so code built against an
		/// old id keeps that id until it is rebuilt. Every id shares the upper half 0x7f08, and the
		/// lower half counts from 0x0000 to 0x0114 with no gap or repeat: 277 ids.
		/// </summary>
		public class Drawable
		{
			/// <summary>
			/// Names sort without regard to case. Creategroup (0x7f080038) therefore sits between
			/// brown_MarkerZ (0x7f080037) and darkgreen_MarkerA (0x7f080039), and ic_alert through
			/// joingroup start the run 0x7f08006d–0x7f080074 between the green and orange markers.
			/// </summary>
			public const int addplace = 0x7f080000, alert_button = 0x7f080001, alerthistory = 0x7f080002, aroundme = 0x7f080003, Creategroup = 0x7f080038, ic_alert = 0x7f08006d, ic_notification = 0x7f08006e, icon = 0x7f08006f, joingroup = 0x7f080070;
			/// <summary>
			/// placeholder1_4x4 (0x7f0800c3) falls between pink_MarkerZ and purple_MarkerA, and
			/// restore, restore2 and saveplace take 0x7f0800f8–0x7f0800fa between the red and
			/// yellow runs. Together with the line above, these are the 17 ids that are not
			/// markers.
			/// </summary>
			public const int joingroup2 = 0x7f080071, locationhistory = 0x7f080072, logo2 = 0x7f080073, manage_subscription = 0x7f080074, placeholder1_4x4 = 0x7f0800c3, restore = 0x7f0800f8, restore2 = 0x7f0800f9, saveplace = 0x7f0800fa;
			/// <summary>
			/// Every colour has 26 markers, A to Z, on consecutive ids. Red runs from 0x7f0800de to
			/// 0x7f0800f7 (0xde + 25 = 0xf7). The colours are listed in a fixed order that is not
			/// id order, so red comes first here even though its ids are among the highest.
			/// </summary>
			public const int red_MarkerA = 0x7f0800de, red_MarkerB = 0x7f0800df, red_MarkerC = 0x7f0800e0, red_MarkerD = 0x7f0800e1, red_MarkerE = 0x7f0800e2, red_MarkerF = 0x7f0800e3, red_MarkerG = 0x7f0800e4, red_MarkerH = 0x7f0800e5, red_MarkerI = 0x7f0800e6;
			public const int red_MarkerJ = 0x7f0800e7, red_MarkerK = 0x7f0800e8, red_MarkerL = 0x7f0800e9, red_MarkerM = 0x7f0800ea, red_MarkerN = 0x7f0800eb, red_MarkerO = 0x7f0800ec, red_MarkerP = 0x7f0800ed, red_MarkerQ = 0x7f0800ee, red_MarkerR = 0x7f0800ef;
			public const int red_MarkerS = 0x7f0800f0, red_MarkerT = 0x7f0800f1, red_MarkerU = 0x7f0800f2, red_MarkerV = 0x7f0800f3, red_MarkerW = 0x7f0800f4, red_MarkerX = 0x7f0800f5, red_MarkerY = 0x7f0800f6, red_MarkerZ = 0x7f0800f7;
			/// <summary>
			/// Blue holds 0x7f080004–0x7f08001d, directly after aroundme (0x7f080003), because
			/// "blue" sorts right after the names that start with "a".
			/// </summary>
			public const int blue_MarkerA = 0x7f080004, blue_MarkerB = 0x7f080005, blue_MarkerC = 0x7f080006, blue_MarkerD = 0x7f080007, blue_MarkerE = 0x7f080008, blue_MarkerF = 0x7f080009, blue_MarkerG = 0x7f08000a, blue_MarkerH = 0x7f08000b, blue_MarkerI = 0x7f08000c;
			public const int blue_MarkerJ = 0x7f08000d, blue_MarkerK = 0x7f08000e, blue_MarkerL = 0x7f08000f, blue_MarkerM = 0x7f080010, blue_MarkerN = 0x7f080011, blue_MarkerO = 0x7f080012, blue_MarkerP = 0x7f080013, blue_MarkerQ = 0x7f080014, blue_MarkerR = 0x7f080015;
			public const int blue_MarkerS = 0x7f080016, blue_MarkerT = 0x7f080017, blue_MarkerU = 0x7f080018, blue_MarkerV = 0x7f080019, blue_MarkerW = 0x7f08001a, blue_MarkerX = 0x7f08001b, blue_MarkerY = 0x7f08001c, blue_MarkerZ = 0x7f08001d;
			/// <summary>
			/// Green holds 0x7f080053–0x7f08006c and follows darkgreen with no gap.
			/// </summary>
			public const int green_MarkerA = 0x7f080053, green_MarkerB = 0x7f080054, green_MarkerC = 0x7f080055, green_MarkerD = 0x7f080056, green_MarkerE = 0x7f080057, green_MarkerF = 0x7f080058, green_MarkerG = 0x7f080059, green_MarkerH = 0x7f08005a, green_MarkerI = 0x7f08005b;
			public const int green_MarkerJ = 0x7f08005c, green_MarkerK = 0x7f08005d, green_MarkerL = 0x7f08005e, green_MarkerM = 0x7f08005f, green_MarkerN = 0x7f080060, green_MarkerO = 0x7f080061, green_MarkerP = 0x7f080062, green_MarkerQ = 0x7f080063, green_MarkerR = 0x7f080064;
			public const int green_MarkerS = 0x7f080065, green_MarkerT = 0x7f080066, green_MarkerU = 0x7f080067, green_MarkerV = 0x7f080068, green_MarkerW = 0x7f080069, green_MarkerX = 0x7f08006a, green_MarkerY = 0x7f08006b, green_MarkerZ = 0x7f08006c;
			/// <summary>
			/// Yellow holds 0x7f0800fb–0x7f080114 and ends on the highest id. 0x114 is 276, so 0
			/// through 276 gives the 277 ids.
			/// </summary>
			public const int yellow_MarkerA = 0x7f0800fb, yellow_MarkerB = 0x7f0800fc, yellow_MarkerC = 0x7f0800fd, yellow_MarkerD = 0x7f0800fe, yellow_MarkerE = 0x7f0800ff, yellow_MarkerF = 0x7f080100, yellow_MarkerG = 0x7f080101, yellow_MarkerH = 0x7f080102, yellow_MarkerI = 0x7f080103;
			public const int yellow_MarkerJ = 0x7f080104, yellow_MarkerK = 0x7f080105, yellow_MarkerL = 0x7f080106, yellow_MarkerM = 0x7f080107, yellow_MarkerN = 0x7f080108, yellow_MarkerO = 0x7f080109, yellow_MarkerP = 0x7f08010a, yellow_MarkerQ = 0x7f08010b, yellow_MarkerR = 0x7f08010c;
			public const int yellow_MarkerS = 0x7f08010d, yellow_MarkerT = 0x7f08010e, yellow_MarkerU = 0x7f08010f, yellow_MarkerV = 0x7f080110, yellow_MarkerW = 0x7f080111, yellow_MarkerX = 0x7f080112, yellow_MarkerY = 0x7f080113, yellow_MarkerZ = 0x7f080114;
			/// <summary>
			/// Brown holds 0x7f08001e–0x7f080037, so its run ends one below Creategroup.
			/// </summary>
			public const int brown_MarkerA = 0x7f08001e, brown_MarkerB = 0x7f08001f, brown_MarkerC = 0x7f080020, brown_MarkerD = 0x7f080021, brown_MarkerE = 0x7f080022, brown_MarkerF = 0x7f080023, brown_MarkerG = 0x7f080024, brown_MarkerH = 0x7f080025, brown_MarkerI = 0x7f080026;
			public const int brown_MarkerJ = 0x7f080027, brown_MarkerK = 0x7f080028, brown_MarkerL = 0x7f080029, brown_MarkerM = 0x7f08002a, brown_MarkerN = 0x7f08002b, brown_MarkerO = 0x7f08002c, brown_MarkerP = 0x7f08002d, brown_MarkerQ = 0x7f08002e, brown_MarkerR = 0x7f08002f;
			public const int brown_MarkerS = 0x7f080030, brown_MarkerT = 0x7f080031, brown_MarkerU = 0x7f080032, brown_MarkerV = 0x7f080033, brown_MarkerW = 0x7f080034, brown_MarkerX = 0x7f080035, brown_MarkerY = 0x7f080036, brown_MarkerZ = 0x7f080037;
			/// <summary>
			/// Darkgreen holds 0x7f080039–0x7f080052, starting one above Creategroup.
			/// </summary>
			public const int darkgreen_MarkerA = 0x7f080039, darkgreen_MarkerB = 0x7f08003a, darkgreen_MarkerC = 0x7f08003b, darkgreen_MarkerD = 0x7f08003c, darkgreen_MarkerE = 0x7f08003d, darkgreen_MarkerF = 0x7f08003e, darkgreen_MarkerG = 0x7f08003f, darkgreen_MarkerH = 0x7f080040, darkgreen_MarkerI = 0x7f080041;
			public const int darkgreen_MarkerJ = 0x7f080042, darkgreen_MarkerK = 0x7f080043, darkgreen_MarkerL = 0x7f080044, darkgreen_MarkerM = 0x7f080045, darkgreen_MarkerN = 0x7f080046, darkgreen_MarkerO = 0x7f080047, darkgreen_MarkerP = 0x7f080048, darkgreen_MarkerQ = 0x7f080049, darkgreen_MarkerR = 0x7f08004a;
			public const int darkgreen_MarkerS = 0x7f08004b, darkgreen_MarkerT = 0x7f08004c, darkgreen_MarkerU = 0x7f08004d, darkgreen_MarkerV = 0x7f08004e, darkgreen_MarkerW = 0x7f08004f, darkgreen_MarkerX = 0x7f080050, darkgreen_MarkerY = 0x7f080051, darkgreen_MarkerZ = 0x7f080052;
			/// <summary>
			/// Orange holds 0x7f080075–0x7f08008e, starting one above manage_subscription
			/// (0x7f080074).
			/// </summary>
			public const int orange_MarkerA = 0x7f080075, orange_MarkerB = 0x7f080076, orange_MarkerC = 0x7f080077, orange_MarkerD = 0x7f080078, orange_MarkerE = 0x7f080079, orange_MarkerF = 0x7f08007a, orange_MarkerG = 0x7f08007b, orange_MarkerH = 0x7f08007c, orange_MarkerI = 0x7f08007d;
			public const int orange_MarkerJ = 0x7f08007e, orange_MarkerK = 0x7f08007f, orange_MarkerL = 0x7f080080, orange_MarkerM = 0x7f080081, orange_MarkerN = 0x7f080082, orange_MarkerO = 0x7f080083, orange_MarkerP = 0x7f080084, orange_MarkerQ = 0x7f080085, orange_MarkerR = 0x7f080086;
			public const int orange_MarkerS = 0x7f080087, orange_MarkerT = 0x7f080088, orange_MarkerU = 0x7f080089, orange_MarkerV = 0x7f08008a, orange_MarkerW = 0x7f08008b, orange_MarkerX = 0x7f08008c, orange_MarkerY = 0x7f08008d, orange_MarkerZ = 0x7f08008e;
			/// <summary>
			/// Paleblue holds 0x7f08008f–0x7f0800a8 and follows orange with no gap.
			/// </summary>
			public const int paleblue_MarkerA = 0x7f08008f, paleblue_MarkerB = 0x7f080090, paleblue_MarkerC = 0x7f080091, paleblue_MarkerD = 0x7f080092, paleblue_MarkerE = 0x7f080093, paleblue_MarkerF = 0x7f080094, paleblue_MarkerG = 0x7f080095, paleblue_MarkerH = 0x7f080096, paleblue_MarkerI = 0x7f080097;
			public const int paleblue_MarkerJ = 0x7f080098, paleblue_MarkerK = 0x7f080099, paleblue_MarkerL = 0x7f08009a, paleblue_MarkerM = 0x7f08009b, paleblue_MarkerN = 0x7f08009c, paleblue_MarkerO = 0x7f08009d, paleblue_MarkerP = 0x7f08009e, paleblue_MarkerQ = 0x7f08009f, paleblue_MarkerR = 0x7f0800a0;
			public const int paleblue_MarkerS = 0x7f0800a1, paleblue_MarkerT = 0x7f0800a2, paleblue_MarkerU = 0x7f0800a3, paleblue_MarkerV = 0x7f0800a4, paleblue_MarkerW = 0x7f0800a5, paleblue_MarkerX = 0x7f0800a6, paleblue_MarkerY = 0x7f0800a7, paleblue_MarkerZ = 0x7f0800a8;
			/// <summary>
			/// Pink holds 0x7f0800a9–0x7f0800c2, one below placeholder1_4x4.
			/// </summary>
			public const int pink_MarkerA = 0x7f0800a9, pink_MarkerB = 0x7f0800aa, pink_MarkerC = 0x7f0800ab, pink_MarkerD = 0x7f0800ac, pink_MarkerE = 0x7f0800ad, pink_MarkerF = 0x7f0800ae, pink_MarkerG = 0x7f0800af, pink_MarkerH = 0x7f0800b0, pink_MarkerI = 0x7f0800b1;
			public const int pink_MarkerJ = 0x7f0800b2, pink_MarkerK = 0x7f0800b3, pink_MarkerL = 0x7f0800b4, pink_MarkerM = 0x7f0800b5, pink_MarkerN = 0x7f0800b6, pink_MarkerO = 0x7f0800b7, pink_MarkerP = 0x7f0800b8, pink_MarkerQ = 0x7f0800b9, pink_MarkerR = 0x7f0800ba;
			public const int pink_MarkerS = 0x7f0800bb, pink_MarkerT = 0x7f0800bc, pink_MarkerU = 0x7f0800bd, pink_MarkerV = 0x7f0800be, pink_MarkerW = 0x7f0800bf, pink_MarkerX = 0x7f0800c0, pink_MarkerY = 0x7f0800c1, pink_MarkerZ = 0x7f0800c2;
			/// <summary>
			/// Purple holds 0x7f0800c4–0x7f0800dd, between placeholder1_4x4 and red_MarkerA.
			/// </summary>
			public const int purple_MarkerA = 0x7f0800c4, purple_MarkerB = 0x7f0800c5, purple_MarkerC = 0x7f0800c6, purple_MarkerD = 0x7f0800c7, purple_MarkerE = 0x7f0800c8, purple_MarkerF = 0x7f0800c9, purple_MarkerG = 0x7f0800ca, purple_MarkerH = 0x7f0800cb, purple_MarkerI = 0x7f0800cc;
			public const int purple_MarkerJ = 0x7f0800cd, purple_MarkerK = 0x7f0800ce, purple_MarkerL = 0x7f0800cf, purple_MarkerM = 0x7f0800d0, purple_MarkerN = 0x7f0800d1, purple_MarkerO = 0x7f0800d2, purple_MarkerP = 0x7f0800d3, purple_MarkerQ = 0x7f0800d4, purple_MarkerR = 0x7f0800d5;
			public const int purple_MarkerS = 0x7f0800d6, purple_MarkerT = 0x7f0800d7, purple_MarkerU = 0x7f0800d8, purple_MarkerV = 0x7f0800d9, purple_MarkerW = 0x7f0800da, purple_MarkerX = 0x7f0800db, purple_MarkerY = 0x7f0800dc, purple_MarkerZ = 0x7f0800dd;
		}

		public partial class Styleable
		{
			/// <summary>
			/// These 79 static arrays have no initializers, so each one is null until something
			/// assigns it, and any read before that gets null.
			/// </summary>
			public static int[] ActionBar, ActionBarLayout, ActionMenuItemView, ActionMenuView, ActionMode, ActivityChooserView, AlertDialog, AnimatedStateListDrawableCompat;
			public static int[] AnimatedStateListDrawableItem, AnimatedStateListDrawableTransition, AppBarLayout, AppBarLayoutStates, AppBarLayout_Layout, AppCompatImageView, AppCompatSeekBar, AppCompatTextHelper;
			public static int[] AppCompatTextView, AppCompatTheme, BottomAppBar, BottomNavigationView, BottomSheetBehavior_Layout, ButtonBarLayout, CardView, Chip;
			public static int[] ChipGroup, CollapsingToolbarLayout, CollapsingToolbarLayout_Layout, ColorStateListItem, CompoundButton, CoordinatorLayout, CoordinatorLayout_Layout, DesignTheme;
			public static int[] DrawerArrowToggle, FloatingActionButton, FloatingActionButton_Behavior_Layout, FlowLayout, FontFamily, FontFamilyFont, ForegroundLinearLayout, GradientColor;
			public static int[] GradientColorItem, ItemsViewRendererTheme, LinearLayoutCompat, LinearLayoutCompat_Layout, ListPopupWindow, LoadingImageView, MapAttrs, MaterialButton;
			public static int[] MaterialCardView, MaterialComponentsTheme, MediaRouteButton, MenuGroup, MenuItem, MenuView, NavigationView, PopupWindow;
			public static int[] PopupWindowBackgroundState, RecycleListView, RecyclerView, ScrimInsetsFrameLayout, ScrollingViewBehavior_Layout, ScrollViewRendererTheme, SearchView, SignInButton;
			public static int[] Snackbar, SnackbarLayout, Spinner, StateListDrawable, StateListDrawableItem, SwitchCompat, TabItem, TabLayout;
			/// <summary>
			/// This line closes the list in name order and has seven arrays where the lines above
			/// have eight.
			/// </summary>
			public static int[] TextAppearance, TextInputLayout, ThemeEnforcement, Toolbar, View, ViewBackgroundHelper, ViewStubCompat;
		}
	}
}
