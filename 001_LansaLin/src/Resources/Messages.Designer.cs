namespace LansaLin.Resources {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Messages {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Messages() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("LansaLin.Resources.Messages", typeof(Messages).Assembly);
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
        
        internal static string AudioDeviceFailed {
            get {
                return ResourceManager.GetString("AudioDeviceFailed", resourceCulture);
            }
        }
        
        internal static string AudioOnAirFailed {
            get {
                return ResourceManager.GetString("AudioOnAirFailed", resourceCulture);
            }
        }
        
        internal static string AudioOnAirStart {
            get {
                return ResourceManager.GetString("AudioOnAirStart", resourceCulture);
            }
        }

        internal static string Block_All_Chat {
            get {
                return ResourceManager.GetString("Block_All_Chat", resourceCulture);
            }
        }
        
        internal static string Block_Chat {
            get {
                return ResourceManager.GetString("Block_Chat", resourceCulture);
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
        
        internal static string cancel_lecture {
            get {
                return ResourceManager.GetString("cancel_lecture", resourceCulture);
            }
        }
        
        internal static string cancel_prevent_chat0 {
            get {
                return ResourceManager.GetString("cancel_prevent_chat0", resourceCulture);
            }
        }
        
        internal static string chatting_is_disabled {
            get {
                return ResourceManager.GetString("chatting_is_disabled", resourceCulture);
            }
        }
        
        internal static string chatting_is_porbidden {
            get {
                return ResourceManager.GetString("chatting_is_porbidden", resourceCulture);
            }
        }
        
        internal static string chatting_popup {
            get {
                return ResourceManager.GetString("chatting_popup", resourceCulture);
            }
        }
        
        internal static string clear_chat_history_server {
            get {
                return ResourceManager.GetString("clear_chat_history_server", resourceCulture);
            }
        }
        
        internal static string close {
            get {
                return ResourceManager.GetString("close", resourceCulture);
            }
        }
        
        internal static string close_popup {
            get {
                return ResourceManager.GetString("close_popup", resourceCulture);
            }
        }

        internal static string Enable_All_Chat {
            get {
                return ResourceManager.GetString("Enable_All_Chat", resourceCulture);
            }
        }
        
        internal static string Enable_Chat {
            get {
                return ResourceManager.GetString("Enable_Chat", resourceCulture);
            }
        }
        
        internal static string end_after0 {
            get {
                return ResourceManager.GetString("end_after0", resourceCulture);
            }
        }
        
        internal static string end_recording {
            get {
                return ResourceManager.GetString("end_recording", resourceCulture);
            }
        }
        
        internal static string enter_room {
            get {
                return ResourceManager.GetString("enter_room", resourceCulture);
            }
        }
        
        internal static string Filter {
            get {
                return ResourceManager.GetString("Filter", resourceCulture);
            }
        }
        
        internal static string Filter_Off {
            get {
                return ResourceManager.GetString("Filter_Off", resourceCulture);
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
        
        internal static string have_broadcast_roll0 {
            get {
                return ResourceManager.GetString("have_broadcast_roll0", resourceCulture);
            }
        }
        
        internal static string help {
            get {
                return ResourceManager.GetString("help", resourceCulture);
            }
        }
        
        internal static string image_screen_sharing {
            get {
                return ResourceManager.GetString("image_screen_sharing", resourceCulture);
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
        
        internal static string InvitedLecturing {
            get {
                return ResourceManager.GetString("InvitedLecturing", resourceCulture);
            }
        }
        
        internal static string kick_off_end0 {
            get {
                return ResourceManager.GetString("kick_off_end0", resourceCulture);
            }
        }
        
        internal static string kick_off_for01 {
            get {
                return ResourceManager.GetString("kick_off_for01", resourceCulture);
            }
        }
        
        internal static string login_as_student {
            get {
                return ResourceManager.GetString("login_as_student", resourceCulture);
            }
        }
        
        internal static string not_recording {
            get {
                return ResourceManager.GetString("not_recording", resourceCulture);
            }
        }
        
        internal static string not_sent_invite0 {
            get {
                return ResourceManager.GetString("not_sent_invite0", resourceCulture);
            }
        }
        
        internal static string prevent_chat0 {
            get {
                return ResourceManager.GetString("prevent_chat0", resourceCulture);
            }
        }
        
        internal static string quick_answer {
            get {
                return ResourceManager.GetString("quick_answer", resourceCulture);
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
        
        internal static string RecordFailedByDisable {
            get {
                return ResourceManager.GetString("RecordFailedByDisable", resourceCulture);
            }
        }
        
        internal static string RecordFailedByNotCasting {
            get {
                return ResourceManager.GetString("RecordFailedByNotCasting", resourceCulture);
            }
        }
        
        internal static string refuse_invite0 {
            get {
                return ResourceManager.GetString("refuse_invite0", resourceCulture);
            }
        }
        
        internal static string refuse_take_over0 {
            get {
                return ResourceManager.GetString("refuse_take_over0", resourceCulture);
            }
        }
        
        internal static string RequestReadyLecturing {
            get {
                return ResourceManager.GetString("RequestReadyLecturing", resourceCulture);
            }
        }
        
        internal static string restart_recording {
            get {
                return ResourceManager.GetString("restart_recording", resourceCulture);
            }
        }
        
        internal static string return_the_right_of_lecturing {
            get {
                return ResourceManager.GetString("return_the_right_of_lecturing", resourceCulture);
            }
        }
        
        internal static string save_chat_to_file {
            get {
                return ResourceManager.GetString("save_chat_to_file", resourceCulture);
            }
        }
        
        internal static string ScreenShareOnAirFailed {
            get {
                return ResourceManager.GetString("ScreenShareOnAirFailed", resourceCulture);
            }
        }
        
        internal static string ScreenShareOnAirStart {
            get {
                return ResourceManager.GetString("ScreenShareOnAirStart", resourceCulture);
            }
        }
        
        internal static string select_the_screen_to_share {
            get {
                return ResourceManager.GetString("select_the_screen_to_share", resourceCulture);
            }
        }
        
        internal static string send_invite0 {
            get {
                return ResourceManager.GetString("send_invite0", resourceCulture);
            }
        }
        
        internal static string send_take_over0 {
            get {
                return ResourceManager.GetString("send_take_over0", resourceCulture);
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
        
        internal static string take_back_invite0 {
            get {
                return ResourceManager.GetString("take_back_invite0", resourceCulture);
            }
        }
        
        internal static string TeacherMoveInvaildMsg {
            get {
                return ResourceManager.GetString("TeacherMoveInvaildMsg", resourceCulture);
            }
        }
        
        internal static string TeacherMoveMsg {
            get {
                return ResourceManager.GetString("TeacherMoveMsg", resourceCulture);
            }
        }
        
        internal static string TeacherPreppareMsg {
            get {
                return ResourceManager.GetString("TeacherPreppareMsg", resourceCulture);
            }
        }
        
        internal static string TeacherSubTeacherOffDone {
            get {
                return ResourceManager.GetString("TeacherSubTeacherOffDone", resourceCulture);
            }
        }
        
        internal static string TeacherSubTeacherOffMsg {
            get {
                return ResourceManager.GetString("TeacherSubTeacherOffMsg", resourceCulture);
            }
        }
        
        internal static string TeacherSubTeacherSetDone {
            get {
                return ResourceManager.GetString("TeacherSubTeacherSetDone", resourceCulture);
            }
        }
        
        internal static string TeacherSubTeacherSetMsg {
            get {
                return ResourceManager.GetString("TeacherSubTeacherSetMsg", resourceCulture);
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
        
        internal static string VideoDeviceFailed {
            get {
                return ResourceManager.GetString("VideoDeviceFailed", resourceCulture);
            }
        }
        
        internal static string VideoOnAirFailed {
            get {
                return ResourceManager.GetString("VideoOnAirFailed", resourceCulture);
            }
        }
        
        internal static string VideoOnAirStart {
            get {
                return ResourceManager.GetString("VideoOnAirStart", resourceCulture);
            }
        }
        
        internal static string view_original_size {
            get {
                return ResourceManager.GetString("view_original_size", resourceCulture);
            }
        }

        internal static string Whisper {
            get {
                return ResourceManager.GetString("Whisper", resourceCulture);
            }
        }
        
        internal static string whisper_add {
            get {
                return ResourceManager.GetString("whisper_add", resourceCulture);
            }
        }
        
        internal static string Whisper_End {
            get {
                return ResourceManager.GetString("Whisper_End", resourceCulture);
            }
        }
        
        internal static string whisper_is_porbidden {
            get {
                return ResourceManager.GetString("whisper_is_porbidden", resourceCulture);
            }
        }
        
        internal static string whiteboard_screen_sharing {
            get {
                return ResourceManager.GetString("whiteboard_screen_sharing", resourceCulture);
            }
        }
        
        internal static string with_popup {
            get {
                return ResourceManager.GetString("with_popup", resourceCulture);
            }
        }
    }
}
