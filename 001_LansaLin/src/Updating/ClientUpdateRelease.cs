/*
 * Turns the update feed's JSON into a checked release record and throws InvalidDataException on
 * any bad field. It needs string fields, a 3- or 4-part version, a 64-digit hex SHA-256, an
 * absolute HTTPS URL with no user info, query or fragment, and a bounded size.
 * ClientUpdateProtocol also uses ParseVersion to compare versions.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Web.Script.Serialization;

namespace LansaLin.Updating {
    sealed class ClientUpdateRelease {
        internal string VersionText;
        internal string Sha256;
        internal string Notes;
        internal Version Version;
        internal Uri DownloadUri;
        internal long Size;
        internal static Version ParseVersion(string text) {
            Version value;
            if (text == null ||
                !System.Text.RegularExpressions.Regex.IsMatch(text, @"^\d+\.\d+\.\d+(\.\d+)?$") ||
                !Version.TryParse(text, out value))
                throw new InvalidDataException("업데이트 버전 정보가 올바르지 않습니다.");
            return new Version(value.Major, value.Minor, value.Build, Math.Max(0, value.Revision));
        }
        internal static ClientUpdateRelease Parse(string json) {
            // Limits the JSON to 32768 characters and nesting to 8 levels.
            var serializer = new JavaScriptSerializer(); serializer.MaxJsonLength = 32768; serializer.RecursionLimit=8;
            var data = serializer.Deserialize<Dictionary<string, object>>(json);
            if (data == null) throw new InvalidDataException("업데이트 정보가 없습니다.");
            var r=new ClientUpdateRelease();
            r.VersionText=Text(data, "version"); r.Version=ParseVersion(r.VersionText);
            r.Sha256=Text(data, "sha256");
            if(!System.Text.RegularExpressions.Regex.IsMatch(r.Sha256,@"^[0-9a-fA-F]{64}$"))throw new InvalidDataException("업데이트 검증 정보가 올바르지 않습니다.");
            Uri u; if(!Uri.TryCreate(Text(data,"url"),UriKind.Absolute,out u)||u.Scheme!=Uri.UriSchemeHttps||u.UserInfo.Length!=0||u.Query.Length!=0||u.Fragment.Length!=0)throw new InvalidDataException("업데이트 다운로드 주소가 올바르지 않습니다.");
            r.DownloadUri=u;
            // size may arrive as a number or a string, and it must lie between 1 and 209715200
            // bytes (200 MiB).
            object value; if(!data.TryGetValue("size",out value)||!long.TryParse(Convert.ToString(value,CultureInfo.InvariantCulture),out r.Size)||r.Size<=0||r.Size>200L*1024*1024)throw new InvalidDataException("업데이트 파일 크기가 올바르지 않습니다.");
            // notes is optional, so a missing or non-string value becomes empty, and longer text
            // is cut to 2000 characters.
            r.Notes=data.TryGetValue("notes",out value)&&value is string?(string)value:string.Empty; if(r.Notes.Length>2000)r.Notes=r.Notes.Substring(0,2000);
            return r;
        }
        static string Text(Dictionary<string, object> data, string key) {
            object value;
            // Missing keys and non-string values are both rejected, so a version sent as a JSON
            // number fails here.
            if(!data.TryGetValue(key,out value)||!(value is string))throw new InvalidDataException("업데이트 정보가 올바르지 않습니다.");
            return (string)value;
        }
    }
}
