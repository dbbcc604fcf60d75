/*
 * Opens the device mail client with a prefilled support inquiry whose body carries the user ID,
 * app version, device model and OS version.
 */
using System;
using UnityEngine;

public static class Inquiry
{
	const string EmailAddress = "support@mail.example";

	public static void OpenMailer(string userId)
	{
		// A null ID is replaced with fixed placeholder text, so the body never shows an empty ID
		// line.
		userId = userId ?? "ユーザー未登録";

		const string Subject = "タップモンスター問い合わせ";
		
		int versionCode;
		string version;
		AndroidVersion.GetVersion(out version, out versionCode);
		var appVersion = string.Format("{0} ({1})", version, versionCode);
		var device = SystemInfo.deviceModel;
		
		string body = string.Format(
"\n\n※PCからのメール受信を許可して下さい\n※ここから先は消去しないでください\n—————————————\nID: {0}\nAppVer: {1}\nPlatform: {2}\nOSVer: {3}\n—————————————", 
		userId,
		appVersion, 
		device,
		SystemInfo.operatingSystem);

		// Subject and body are percent-encoded so line breaks and non-ASCII text survive inside
		// the mailto URL query.
		body = Uri.EscapeDataString(body);
		var subject = Uri.EscapeDataString(Subject);
		
		Application.OpenURL(string.Format("mailto:{0}?subject={1}&body={2}", 
			EmailAddress, 
			subject,
			body
		));
	}
}
