using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Windows.Forms;
using LansaLin.Updating;

namespace LansaLin {
    static class ClientUpdates {
        /// <summary>
        /// The logo menu's update check: reads the feed (the "UpdateFeedUrl" setting, else
        /// FeedUrl), downloads and verifies a newer installer, starts it with /update=VERSION and
        /// leaves through ExitForUpdate. Any failure deletes the download and shows its message.
        /// </summary>
        internal static void CheckNow(frmMain owner) {
            string directory=null;
            try{
                ClientUpdateRelease release;
                using(WebClient web=new WebClient())release=ClientUpdateRelease.Parse(web.DownloadString(Config.Get("UpdateFeedUrl",ClientUpdateProtocol.FeedUrl)));
                string current=Assembly.GetExecutingAssembly().GetName().Version.ToString();
                if(release.Version<=ClientUpdateRelease.ParseVersion(current)){
                    StudioMessageBox.Show("최신 버전을 사용하고 있습니다. ("+current+")","업데이트 확인",MessageBoxButtons.OK,MessageBoxIcon.Information);
                    return;
                }
                if(StudioMessageBox.Show("새 버전 "+release.VersionText+"이(가) 있습니다.\r\n\r\n"+release.Notes+"\r\n\r\n지금 업데이트할까요?","업데이트 확인",MessageBoxButtons.YesNo,MessageBoxIcon.Question)!=DialogResult.Yes)return;
                directory=Path.Combine(ClientUpdateProtocol.CacheDirectory,Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(directory);
                string package=Path.Combine(directory,"ltxclsetup.exe");
                using(WebClient web=new WebClient())web.DownloadFile(release.DownloadUri,package);
                ClientUpdateProtocol.VerifyPackage(package,release);
                ClientUpdateProtocol.ValidateUpgrade(FileVersionInfo.GetVersionInfo(package).FileVersion,release.VersionText,current);
                Process.Start(package,"/update="+release.VersionText);
                owner.ExitForUpdate();
            }catch(Exception e)when(e is WebException||e is InvalidDataException||e is IOException||e is UnauthorizedAccessException||e is ArgumentException||e is InvalidOperationException||e is System.ComponentModel.Win32Exception){
                if(directory!=null)ClientUpdateProtocol.DeleteDownload(directory);
                StudioMessageBox.Show(e.Message,"업데이트 확인",MessageBoxButtons.OK,MessageBoxIcon.Error);
            }
        }
    }
}
