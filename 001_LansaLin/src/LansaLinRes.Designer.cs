namespace LansaLin {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class LansaLinRes {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal LansaLinRes() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("LansaLin.LansaLinRes", typeof(LansaLinRes).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string all_switch_off {
            get {
                return ResourceManager.GetString("all_switch_off", resourceCulture);
            }
        }
        
        internal static string all_switch_on {
            get {
                return ResourceManager.GetString("all_switch_on", resourceCulture);
            }
        }
        
        internal static string area_sceen_sharing {
            get {
                return ResourceManager.GetString("area_sceen_sharing", resourceCulture);
            }
        }
        
        internal static System.Drawing.Bitmap bg_splash {
            get {
                object obj = ResourceManager.GetObject("bg_splash", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap bg_top {
            get {
                object obj = ResourceManager.GetObject("bg_top", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap bt_play {
            get {
                object obj = ResourceManager.GetObject("bt_play", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap bt_search {
            get {
                object obj = ResourceManager.GetObject("bt_search", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap bt_searchD {
            get {
                object obj = ResourceManager.GetObject("bt_searchD", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap bt_searchS {
            get {
                object obj = ResourceManager.GetObject("bt_searchS", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap bt_stop {
            get {
                object obj = ResourceManager.GetObject("bt_stop", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string cam_close {
            get {
                return ResourceManager.GetString("cam_close", resourceCulture);
            }
        }
        
        internal static string cam_popup {
            get {
                return ResourceManager.GetString("cam_popup", resourceCulture);
            }
        }
        
        internal static string cancel_grant_staff {
            get {
                return ResourceManager.GetString("cancel_grant_staff", resourceCulture);
            }
        }
        
        internal static string chatting_is_disabled {
            get {
                return ResourceManager.GetString("chatting_is_disabled", resourceCulture);
            }
        }
        
        internal static string chatting_popup {
            get {
                return ResourceManager.GetString("chatting_popup", resourceCulture);
            }
        }
        
        internal static string close {
            get {
                return ResourceManager.GetString("close", resourceCulture);
            }
        }
        
        internal static string filter {
            get {
                return ResourceManager.GetString("filter", resourceCulture);
            }
        }
        
        internal static string fit_to_windows_size {
            get {
                return ResourceManager.GetString("fit_to_windows_size", resourceCulture);
            }
        }
        
        internal static string Fullscreen {
            get {
                return ResourceManager.GetString("Fullscreen", resourceCulture);
            }
        }
        
        internal static string get_back_the_right_of_lecturing {
            get {
                return ResourceManager.GetString("get_back_the_right_of_lecturing", resourceCulture);
            }
        }
        
        internal static string give_the_right_of_lecturing {
            get {
                return ResourceManager.GetString("give_the_right_of_lecturing", resourceCulture);
            }
        }
        
        internal static string grant_staff {
            get {
                return ResourceManager.GetString("grant_staff", resourceCulture);
            }
        }
        
        internal static string hand_over_the_right_of_lecturing_to {
            get {
                return ResourceManager.GetString("hand_over_the_right_of_lecturing_to", resourceCulture);
            }
        }
        
        internal static string help {
            get {
                return ResourceManager.GetString("help", resourceCulture);
            }
        }
        
        internal static string html_Big {
            get {
                return ResourceManager.GetString("html_Big", resourceCulture);
            }
        }
        
        internal static string html_BigDark {
            get {
                return ResourceManager.GetString("html_BigDark", resourceCulture);
            }
        }
        
        internal static string html_Dark {
            get {
                return ResourceManager.GetString("html_Dark", resourceCulture);
            }
        }
        
        internal static string html_Default {
            get {
                return ResourceManager.GetString("html_Default", resourceCulture);
            }
        }
        
        internal static System.Drawing.Bitmap ico_auto_text {
            get {
                object obj = ResourceManager.GetObject("ico_auto_text", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap ico_student_count {
            get {
                object obj = ResourceManager.GetObject("ico_student_count", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_allPause {
            get {
                object obj = ResourceManager.GetObject("icon_allPause", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_allPauseS {
            get {
                object obj = ResourceManager.GetObject("icon_allPauseS", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_allSilent {
            get {
                object obj = ResourceManager.GetObject("icon_allSilent", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_allSilentS {
            get {
                object obj = ResourceManager.GetObject("icon_allSilentS", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_allStart {
            get {
                object obj = ResourceManager.GetObject("icon_allStart", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_allStartS {
            get {
                object obj = ResourceManager.GetObject("icon_allStartS", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_allStop {
            get {
                object obj = ResourceManager.GetObject("icon_allStop", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_allStopS {
            get {
                object obj = ResourceManager.GetObject("icon_allStopS", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_area {
            get {
                object obj = ResourceManager.GetObject("icon_area", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_arrange_style1 {
            get {
                object obj = ResourceManager.GetObject("icon_arrange_style1", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_arrange_style1S {
            get {
                object obj = ResourceManager.GetObject("icon_arrange_style1S", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_arrange_style2 {
            get {
                object obj = ResourceManager.GetObject("icon_arrange_style2", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_arrange_style2S {
            get {
                object obj = ResourceManager.GetObject("icon_arrange_style2S", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_audio {
            get {
                object obj = ResourceManager.GetObject("icon_audio", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_audioS {
            get {
                object obj = ResourceManager.GetObject("icon_audioS", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_blank {
            get {
                object obj = ResourceManager.GetObject("icon_blank", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_blank_on {
            get {
                object obj = ResourceManager.GetObject("icon_blank_on", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_blank_p {
            get {
                object obj = ResourceManager.GetObject("icon_blank_p", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_blank_pS {
            get {
                object obj = ResourceManager.GetObject("icon_blank_pS", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_browser {
            get {
                object obj = ResourceManager.GetObject("icon_browser", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_browserS {
            get {
                object obj = ResourceManager.GetObject("icon_browserS", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_brushS {
            get {
                object obj = ResourceManager.GetObject("icon_brushS", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_channel {
            get {
                object obj = ResourceManager.GetObject("icon_channel", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_channel_on {
            get {
                object obj = ResourceManager.GetObject("icon_channel_on", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_channel_pS {
            get {
                object obj = ResourceManager.GetObject("icon_channel_pS", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_chartS {
            get {
                object obj = ResourceManager.GetObject("icon_chartS", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_chatTheme {
            get {
                object obj = ResourceManager.GetObject("icon_chatTheme", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_chatTheme_basic {
            get {
                object obj = ResourceManager.GetObject("icon_chatTheme_basic", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_chatTheme_basic_big {
            get {
                object obj = ResourceManager.GetObject("icon_chatTheme_basic_big", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_chatTheme_dark {
            get {
                object obj = ResourceManager.GetObject("icon_chatTheme_dark", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_chatTheme_dark_big {
            get {
                object obj = ResourceManager.GetObject("icon_chatTheme_dark_big", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_cursorS {
            get {
                object obj = ResourceManager.GetObject("icon_cursorS", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_documentS {
            get {
                object obj = ResourceManager.GetObject("icon_documentS", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_elimination {
            get {
                object obj = ResourceManager.GetObject("icon_elimination", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_eliminationS {
            get {
                object obj = ResourceManager.GetObject("icon_eliminationS", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_eraser {
            get {
                object obj = ResourceManager.GetObject("icon_eraser", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_eraserS {
            get {
                object obj = ResourceManager.GetObject("icon_eraserS", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_extensionvideo {
            get {
                object obj = ResourceManager.GetObject("icon_extensionvideo", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_extensionvideoS {
            get {
                object obj = ResourceManager.GetObject("icon_extensionvideoS", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_FF {
            get {
                object obj = ResourceManager.GetObject("icon_FF", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_FF12 {
            get {
                object obj = ResourceManager.GetObject("icon_FF12", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_FF15 {
            get {
                object obj = ResourceManager.GetObject("icon_FF15", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_FF16 {
            get {
                object obj = ResourceManager.GetObject("icon_FF16", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_FF2 {
            get {
                object obj = ResourceManager.GetObject("icon_FF2", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_FF4 {
            get {
                object obj = ResourceManager.GetObject("icon_FF4", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_FF8 {
            get {
                object obj = ResourceManager.GetObject("icon_FF8", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_FFS {
            get {
                object obj = ResourceManager.GetObject("icon_FFS", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_figureS {
            get {
                object obj = ResourceManager.GetObject("icon_figureS", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_filter {
            get {
                object obj = ResourceManager.GetObject("icon_filter", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_filter_release {
            get {
                object obj = ResourceManager.GetObject("icon_filter_release", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_filter_releaseS {
            get {
                object obj = ResourceManager.GetObject("icon_filter_releaseS", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_filterS {
            get {
                object obj = ResourceManager.GetObject("icon_filterS", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_HDcam {
            get {
                object obj = ResourceManager.GetObject("icon_HDcam", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_HDcam_on {
            get {
                object obj = ResourceManager.GetObject("icon_HDcam_on", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_HDcam_pS {
            get {
                object obj = ResourceManager.GetObject("icon_HDcam_pS", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_help {
            get {
                object obj = ResourceManager.GetObject("icon_help", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_helpS {
            get {
                object obj = ResourceManager.GetObject("icon_helpS", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_home {
            get {
                object obj = ResourceManager.GetObject("icon_home", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_homeS {
            get {
                object obj = ResourceManager.GetObject("icon_homeS", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_lecturer {
            get {
                object obj = ResourceManager.GetObject("icon_lecturer", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_lineS {
            get {
                object obj = ResourceManager.GetObject("icon_lineS", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_list_lecturer {
            get {
                object obj = ResourceManager.GetObject("icon_list_lecturer", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_list_lecturer2 {
            get {
                object obj = ResourceManager.GetObject("icon_list_lecturer2", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_list_mobile {
            get {
                object obj = ResourceManager.GetObject("icon_list_mobile", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_list_student {
            get {
                object obj = ResourceManager.GetObject("icon_list_student", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_list_studentOn {
            get {
                object obj = ResourceManager.GetObject("icon_list_studentOn", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_lansalin1616 {
            get {
                object obj = ResourceManager.GetObject("icon_lansalin1616", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_menu {
            get {
                object obj = ResourceManager.GetObject("icon_menu", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_menuS {
            get {
                object obj = ResourceManager.GetObject("icon_menuS", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_microphone {
            get {
                object obj = ResourceManager.GetObject("icon_microphone", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_microphoneM {
            get {
                object obj = ResourceManager.GetObject("icon_microphoneM", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_microphoneS {
            get {
                object obj = ResourceManager.GetObject("icon_microphoneS", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_move {
            get {
                object obj = ResourceManager.GetObject("icon_move", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_moveS {
            get {
                object obj = ResourceManager.GetObject("icon_moveS", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_notice {
            get {
                object obj = ResourceManager.GetObject("icon_notice", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_novideo {
            get {
                object obj = ResourceManager.GetObject("icon_novideo", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_novideoS {
            get {
                object obj = ResourceManager.GetObject("icon_novideoS", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_off_G {
            get {
                object obj = ResourceManager.GetObject("icon_off_G", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_on_G {
            get {
                object obj = ResourceManager.GetObject("icon_on_G", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_on_S {
            get {
                object obj = ResourceManager.GetObject("icon_on_S", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_onair {
            get {
                object obj = ResourceManager.GetObject("icon_onair", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_onairS {
            get {
                object obj = ResourceManager.GetObject("icon_onairS", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_pause {
            get {
                object obj = ResourceManager.GetObject("icon_pause", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_pauseS {
            get {
                object obj = ResourceManager.GetObject("icon_pauseS", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_PauseScreen {
            get {
                object obj = ResourceManager.GetObject("icon_PauseScreen", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_pencilS {
            get {
                object obj = ResourceManager.GetObject("icon_pencilS", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_photo {
            get {
                object obj = ResourceManager.GetObject("icon_photo", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_play {
            get {
                object obj = ResourceManager.GetObject("icon_play", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_playS {
            get {
                object obj = ResourceManager.GetObject("icon_playS", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_PlayScreen {
            get {
                object obj = ResourceManager.GetObject("icon_PlayScreen", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_playvideo {
            get {
                object obj = ResourceManager.GetObject("icon_playvideo", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_playvideoS {
            get {
                object obj = ResourceManager.GetObject("icon_playvideoS", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_pop_forward_chat {
            get {
                object obj = ResourceManager.GetObject("icon_pop_forward_chat", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_pop_forward_chatS {
            get {
                object obj = ResourceManager.GetObject("icon_pop_forward_chatS", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_pop_forward_share {
            get {
                object obj = ResourceManager.GetObject("icon_pop_forward_share", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_pop_forward_shareS {
            get {
                object obj = ResourceManager.GetObject("icon_pop_forward_shareS", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_popin {
            get {
                object obj = ResourceManager.GetObject("icon_popin", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_popinS {
            get {
                object obj = ResourceManager.GetObject("icon_popinS", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_popout {
            get {
                object obj = ResourceManager.GetObject("icon_popout", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_popoutS {
            get {
                object obj = ResourceManager.GetObject("icon_popoutS", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_prohibition {
            get {
                object obj = ResourceManager.GetObject("icon_prohibition", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_prohibitionS {
            get {
                object obj = ResourceManager.GetObject("icon_prohibitionS", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_QuitScreen {
            get {
                object obj = ResourceManager.GetObject("icon_QuitScreen", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_recoding {
            get {
                object obj = ResourceManager.GetObject("icon_recoding", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_recodingS {
            get {
                object obj = ResourceManager.GetObject("icon_recodingS", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_record {
            get {
                object obj = ResourceManager.GetObject("icon_record", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_recordS {
            get {
                object obj = ResourceManager.GetObject("icon_recordS", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_remote {
            get {
                object obj = ResourceManager.GetObject("icon_remote", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_remoteS {
            get {
                object obj = ResourceManager.GetObject("icon_remoteS", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_RWD {
            get {
                object obj = ResourceManager.GetObject("icon_RWD", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_RWDS {
            get {
                object obj = ResourceManager.GetObject("icon_RWDS", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_scaledownvideo {
            get {
                object obj = ResourceManager.GetObject("icon_scaledownvideo", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_scaledownvideoS {
            get {
                object obj = ResourceManager.GetObject("icon_scaledownvideoS", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_screen_windowonly {
            get {
                object obj = ResourceManager.GetObject("icon_screen_windowonly", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_screen_windowonlyS {
            get {
                object obj = ResourceManager.GetObject("icon_screen_windowonlyS", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_screen1 {
            get {
                object obj = ResourceManager.GetObject("icon_screen1", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_screen1_on {
            get {
                object obj = ResourceManager.GetObject("icon_screen1_on", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_screen1pS {
            get {
                object obj = ResourceManager.GetObject("icon_screen1pS", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_screen2 {
            get {
                object obj = ResourceManager.GetObject("icon_screen2", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_screen2_on {
            get {
                object obj = ResourceManager.GetObject("icon_screen2_on", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_screen2pS {
            get {
                object obj = ResourceManager.GetObject("icon_screen2pS", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_screen3 {
            get {
                object obj = ResourceManager.GetObject("icon_screen3", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_screen3_on {
            get {
                object obj = ResourceManager.GetObject("icon_screen3_on", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_screen3pS {
            get {
                object obj = ResourceManager.GetObject("icon_screen3pS", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_screen4 {
            get {
                object obj = ResourceManager.GetObject("icon_screen4", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_screen4_on {
            get {
                object obj = ResourceManager.GetObject("icon_screen4_on", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_screen4pS {
            get {
                object obj = ResourceManager.GetObject("icon_screen4pS", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_selectcam {
            get {
                object obj = ResourceManager.GetObject("icon_selectcam", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_selectcamS {
            get {
                object obj = ResourceManager.GetObject("icon_selectcamS", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_setting {
            get {
                object obj = ResourceManager.GetObject("icon_setting", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_settingS {
            get {
                object obj = ResourceManager.GetObject("icon_settingS", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_shareS {
            get {
                object obj = ResourceManager.GetObject("icon_shareS", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_slideinS {
            get {
                object obj = ResourceManager.GetObject("icon_slideinS", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_slideoutS {
            get {
                object obj = ResourceManager.GetObject("icon_slideoutS", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_smileS {
            get {
                object obj = ResourceManager.GetObject("icon_smileS", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_soundoff {
            get {
                object obj = ResourceManager.GetObject("icon_soundoff", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_soundoffS {
            get {
                object obj = ResourceManager.GetObject("icon_soundoffS", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_soundon_max {
            get {
                object obj = ResourceManager.GetObject("icon_soundon_max", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_soundon_maxS {
            get {
                object obj = ResourceManager.GetObject("icon_soundon_maxS", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_soundon_min {
            get {
                object obj = ResourceManager.GetObject("icon_soundon_min", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_soundon_minS {
            get {
                object obj = ResourceManager.GetObject("icon_soundon_minS", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_soundvolum {
            get {
                object obj = ResourceManager.GetObject("icon_soundvolum", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_soundvolum_color {
            get {
                object obj = ResourceManager.GetObject("icon_soundvolum_color", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_stop {
            get {
                object obj = ResourceManager.GetObject("icon_stop", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_stopS {
            get {
                object obj = ResourceManager.GetObject("icon_stopS", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_stopShare {
            get {
                object obj = ResourceManager.GetObject("icon_stopShare", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_stopShare_on {
            get {
                object obj = ResourceManager.GetObject("icon_stopShare_on", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_stopShare_p {
            get {
                object obj = ResourceManager.GetObject("icon_stopShare_p", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_stopShare_pS {
            get {
                object obj = ResourceManager.GetObject("icon_stopShare_pS", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_stopvideo {
            get {
                object obj = ResourceManager.GetObject("icon_stopvideo", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_stopvideoS {
            get {
                object obj = ResourceManager.GetObject("icon_stopvideoS", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_student {
            get {
                object obj = ResourceManager.GetObject("icon_student", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_textS {
            get {
                object obj = ResourceManager.GetObject("icon_textS", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_trash {
            get {
                object obj = ResourceManager.GetObject("icon_trash", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_trashS {
            get {
                object obj = ResourceManager.GetObject("icon_trashS", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_undo {
            get {
                object obj = ResourceManager.GetObject("icon_undo", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_undoS {
            get {
                object obj = ResourceManager.GetObject("icon_undoS", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_user_level10 {
            get {
                object obj = ResourceManager.GetObject("icon_user_level10", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_user_level100 {
            get {
                object obj = ResourceManager.GetObject("icon_user_level100", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_user_level101 {
            get {
                object obj = ResourceManager.GetObject("icon_user_level101", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_user_level102 {
            get {
                object obj = ResourceManager.GetObject("icon_user_level102", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_user_level103 {
            get {
                object obj = ResourceManager.GetObject("icon_user_level103", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_user_level104 {
            get {
                object obj = ResourceManager.GetObject("icon_user_level104", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_user_level11 {
            get {
                object obj = ResourceManager.GetObject("icon_user_level11", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_user_level12 {
            get {
                object obj = ResourceManager.GetObject("icon_user_level12", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_videoShare {
            get {
                object obj = ResourceManager.GetObject("icon_videoShare", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_videoShare_on {
            get {
                object obj = ResourceManager.GetObject("icon_videoShare_on", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_videoShare_pS {
            get {
                object obj = ResourceManager.GetObject("icon_videoShare_pS", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_vod_open {
            get {
                object obj = ResourceManager.GetObject("icon_vod_open", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_vod_openS {
            get {
                object obj = ResourceManager.GetObject("icon_vod_openS", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_vod_skip_ff {
            get {
                object obj = ResourceManager.GetObject("icon_vod_skip_ff", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_vod_skip_rw {
            get {
                object obj = ResourceManager.GetObject("icon_vod_skip_rw", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_wb_2px {
            get {
                object obj = ResourceManager.GetObject("icon_wb_2px", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_wb_4px {
            get {
                object obj = ResourceManager.GetObject("icon_wb_4px", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_wb_6px {
            get {
                object obj = ResourceManager.GetObject("icon_wb_6px", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_wb_8px {
            get {
                object obj = ResourceManager.GetObject("icon_wb_8px", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_wb_arrow {
            get {
                object obj = ResourceManager.GetObject("icon_wb_arrow", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_wb_black {
            get {
                object obj = ResourceManager.GetObject("icon_wb_black", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_wb_bleu {
            get {
                object obj = ResourceManager.GetObject("icon_wb_bleu", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_wb_brush {
            get {
                object obj = ResourceManager.GetObject("icon_wb_brush", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_wb_chatmode_basic {
            get {
                object obj = ResourceManager.GetObject("icon_wb_chatmode_basic", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_wb_chatmode_horizontal {
            get {
                object obj = ResourceManager.GetObject("icon_wb_chatmode_horizontal", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_wb_chatmode_lecturer {
            get {
                object obj = ResourceManager.GetObject("icon_wb_chatmode_lecturer", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_wb_chatmode_vertical {
            get {
                object obj = ResourceManager.GetObject("icon_wb_chatmode_vertical", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_wb_clear {
            get {
                object obj = ResourceManager.GetObject("icon_wb_clear", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_wb_default {
            get {
                object obj = ResourceManager.GetObject("icon_wb_default", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_wb_ellipse_face {
            get {
                object obj = ResourceManager.GetObject("icon_wb_ellipse_face", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_wb_ellipse_line {
            get {
                object obj = ResourceManager.GetObject("icon_wb_ellipse_line", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_wb_gray {
            get {
                object obj = ResourceManager.GetObject("icon_wb_gray", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_wb_green {
            get {
                object obj = ResourceManager.GetObject("icon_wb_green", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_wb_line {
            get {
                object obj = ResourceManager.GetObject("icon_wb_line", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_wb_pink {
            get {
                object obj = ResourceManager.GetObject("icon_wb_pink", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_wb_rectangle_face {
            get {
                object obj = ResourceManager.GetObject("icon_wb_rectangle_face", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_wb_rectangle_line {
            get {
                object obj = ResourceManager.GetObject("icon_wb_rectangle_line", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_wb_red {
            get {
                object obj = ResourceManager.GetObject("icon_wb_red", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_wb_selected {
            get {
                object obj = ResourceManager.GetObject("icon_wb_selected", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_wb_style0 {
            get {
                object obj = ResourceManager.GetObject("icon_wb_style0", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_wb_style1 {
            get {
                object obj = ResourceManager.GetObject("icon_wb_style1", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_wb_style2 {
            get {
                object obj = ResourceManager.GetObject("icon_wb_style2", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_wb_style3 {
            get {
                object obj = ResourceManager.GetObject("icon_wb_style3", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_wb_style4 {
            get {
                object obj = ResourceManager.GetObject("icon_wb_style4", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_wb_style5 {
            get {
                object obj = ResourceManager.GetObject("icon_wb_style5", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_wb_style6 {
            get {
                object obj = ResourceManager.GetObject("icon_wb_style6", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_wb_style7 {
            get {
                object obj = ResourceManager.GetObject("icon_wb_style7", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_wb_text {
            get {
                object obj = ResourceManager.GetObject("icon_wb_text", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_wb_white {
            get {
                object obj = ResourceManager.GetObject("icon_wb_white", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_wb_yellow {
            get {
                object obj = ResourceManager.GetObject("icon_wb_yellow", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_whisper {
            get {
                object obj = ResourceManager.GetObject("icon_whisper", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_whisper_block {
            get {
                object obj = ResourceManager.GetObject("icon_whisper_block", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_whisper_blockS {
            get {
                object obj = ResourceManager.GetObject("icon_whisper_blockS", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_whisperS {
            get {
                object obj = ResourceManager.GetObject("icon_whisperS", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_whiteboard {
            get {
                object obj = ResourceManager.GetObject("icon_whiteboard", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string image_screen_sharing {
            get {
                return ResourceManager.GetString("image_screen_sharing", resourceCulture);
            }
        }
        
        internal static System.Drawing.Bitmap img_pause {
            get {
                object obj = ResourceManager.GetObject("img_pause", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap img_pausebig {
            get {
                object obj = ResourceManager.GetObject("img_pausebig", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap img_prepare {
            get {
                object obj = ResourceManager.GetObject("img_prepare", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap img_timerbarhandle {
            get {
                object obj = ResourceManager.GetObject("img_timerbarhandle", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap img_volumebar_none {
            get {
                object obj = ResourceManager.GetObject("img_volumebar_none", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap img_volumebarhandle {
            get {
                object obj = ResourceManager.GetObject("img_volumebarhandle", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap img_volumebaroff {
            get {
                object obj = ResourceManager.GetObject("img_volumebaroff", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap img_volumebaron {
            get {
                object obj = ResourceManager.GetObject("img_volumebaron", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string installation_completed {
            get {
                return ResourceManager.GetString("installation_completed", resourceCulture);
            }
        }
        
        internal static string invalid_url_please_check_your_web_browser {
            get {
                return ResourceManager.GetString("invalid_url_please_check_your_web_browser", resourceCulture);
            }
        }
        
        internal static System.Drawing.Icon lansalin {
            get {
                object obj = ResourceManager.GetObject("lansalin", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.IO.UnmanagedMemoryStream message {
            get {
                return ResourceManager.GetStream("message", resourceCulture);
            }
        }
        
        internal static System.Drawing.Bitmap mouse_cursor {
            get {
                object obj = ResourceManager.GetObject("mouse_cursor", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string quit_lecture {
            get {
                return ResourceManager.GetString("quit_lecture", resourceCulture);
            }
        }
        
        internal static string quit_screen_sharing {
            get {
                return ResourceManager.GetString("quit_screen_sharing", resourceCulture);
            }
        }
        
        internal static string quit_screen_sharing_and_recording {
            get {
                return ResourceManager.GetString("quit_screen_sharing_and_recording", resourceCulture);
            }
        }
        
        internal static string return_the_right_of_lecturing {
            get {
                return ResourceManager.GetString("return_the_right_of_lecturing", resourceCulture);
            }
        }
        
        internal static string select_the_screen_to_share {
            get {
                return ResourceManager.GetString("select_the_screen_to_share", resourceCulture);
            }
        }
        
        internal static string start_screen_sharing {
            get {
                return ResourceManager.GetString("start_screen_sharing", resourceCulture);
            }
        }
        
        internal static string still_image_name {
            get {
                return ResourceManager.GetString("still_image_name", resourceCulture);
            }
        }
        
        internal static string still_image_name_delete {
            get {
                return ResourceManager.GetString("still_image_name_delete", resourceCulture);
            }
        }
        
        internal static string still_image_name_select {
            get {
                return ResourceManager.GetString("still_image_name_select", resourceCulture);
            }
        }
        
        internal static string stop_screen_sharing {
            get {
                return ResourceManager.GetString("stop_screen_sharing", resourceCulture);
            }
        }
        
        internal static string The_file_is_invalid_select_again {
            get {
                return ResourceManager.GetString("The_file_is_invalid_select_again", resourceCulture);
            }
        }
        
        internal static string The_lansalin_system_is_installed_successfuly {
            get {
                return ResourceManager.GetString("The_lansalin_system_is_installed_successfuly", resourceCulture);
            }
        }
        
        internal static System.Drawing.Bitmap tsbBorder {
            get {
                object obj = ResourceManager.GetObject("tsbBorder", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string view_original_size {
            get {
                return ResourceManager.GetString("view_original_size", resourceCulture);
            }
        }
        
        internal static byte[] wb_Arrow {
            get {
                object obj = ResourceManager.GetObject("wb_Arrow", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static byte[] wb_Circle {
            get {
                object obj = ResourceManager.GetObject("wb_Circle", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static byte[] wb_CircleF {
            get {
                object obj = ResourceManager.GetObject("wb_CircleF", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static byte[] wb_Eraser {
            get {
                object obj = ResourceManager.GetObject("wb_Eraser", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static byte[] wb_Line {
            get {
                object obj = ResourceManager.GetObject("wb_Line", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static byte[] wb_Pencil {
            get {
                object obj = ResourceManager.GetObject("wb_Pencil", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static byte[] wb_Rect {
            get {
                object obj = ResourceManager.GetObject("wb_Rect", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static byte[] wb_RectF {
            get {
                object obj = ResourceManager.GetObject("wb_RectF", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static byte[] wb_Text {
            get {
                object obj = ResourceManager.GetObject("wb_Text", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static string whiteboard_screen_sharing {
            get {
                return ResourceManager.GetString("whiteboard_screen_sharing", resourceCulture);
            }
        }
    }
}
