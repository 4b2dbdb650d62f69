/*
 * On Android, sets the license key and finds the expansion storage path; if the main OBB is
 * missing, it starts a fetch, polls every half second until a path appears, then loads that file
 * as an asset bundle. It stops with an error when no storage path exists, and does nothing more
 * when the OBB is already present.
 */
using UnityEngine;
using System.Collections;

public static class AndroidLauncher
{
    public static IEnumerator DownloadExtensionFile()
    {
        if (GooglePlayDownloader.RunningOnAndroid())
        {
            GooglePlayDownloader.BASE64_PUBLIC_KEY = Configuration.Instance.InitialState.AndroidLicensePublicKey;

            string expPath = GooglePlayDownloader.GetExpansionFilePath();

            if (expPath == null)
            {
                Debug.LogError("Expansion file path not found: device does not have storage?");
                yield break;
            }

            string mainPath = GooglePlayDownloader.GetMainOBBPath(expPath);

            if (mainPath == null)
            {
                GooglePlayDownloader.FetchOBB();
                while (mainPath == null)
                {
                    yield return new WaitForSeconds(0.5f);
                    mainPath = GooglePlayDownloader.GetMainOBBPath(expPath);
                }
                string packageURI = "file://" + mainPath;

                // Cache version 0 is passed, so a copy already cached for this URL under version 0
                // is reused instead of being read again.
                WWW www = WWW.LoadFromCacheOrDownload(packageURI, 0);
                yield return www;

                if (www.assetBundle == null)
                {
                    Debug.LogError("Failed to download asset bundle.");
                    yield break;
                }
            }
        }
    }
}
