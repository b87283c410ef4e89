// Stand-in for Steamworks.NET and its SteamManager sample script (Steam is a sign-in service and is not rebuilt here):
// the workshop is a local folder, so the game's upload and download code runs end to end.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Steamworks;
using UnityEngine;

public class SteamManager : MonoBehaviour
{
    /// <summary>The local workshop is always available; the host or a test may switch it off.</summary>
    public static bool Initialized { get; set; } = true;
}

namespace Steamworks
{
    public enum EResult { k_EResultOK = 1, k_EResultFail = 2, k_EResultFileNotFound = 9 }
    public enum EWorkshopFileType { k_EWorkshopFileTypeCommunity = 0 }
    public enum ERemoteStoragePublishedFileVisibility { k_ERemoteStoragePublishedFileVisibilityPublic = 0 }
    [Flags] public enum EItemState { k_EItemStateNone = 0, k_EItemStateSubscribed = 1, k_EItemStateInstalled = 4 }

    public struct AppId_t
    {
        public uint m_AppId;
        public AppId_t(uint value) { m_AppId = value; }
        public override string ToString() => m_AppId.ToString();
    }

    public struct PublishedFileId_t : IEquatable<PublishedFileId_t>
    {
        public ulong m_PublishedFileId;
        public PublishedFileId_t(ulong value) { m_PublishedFileId = value; }
        public bool Equals(PublishedFileId_t o) => m_PublishedFileId == o.m_PublishedFileId;
        public override bool Equals(object o) => o is PublishedFileId_t p && Equals(p);
        public override int GetHashCode() => m_PublishedFileId.GetHashCode();
        public override string ToString() => m_PublishedFileId.ToString();
    }

    public struct SteamAPICall_t { internal ulong m_SteamAPICall; }
    public struct UGCUpdateHandle_t { internal ulong m_UGCUpdateHandle; }

    public struct CreateItemResult_t
    {
        public EResult m_eResult;
        public PublishedFileId_t m_nPublishedFileId;
        public bool m_bUserNeedsToAcceptWorkshopLegalAgreement;
    }

    public struct SubmitItemUpdateResult_t
    {
        public EResult m_eResult;
    }

    /// <summary>Delivers the result of an API call. Calls finish at once here, so Set calls back straight away.</summary>
    public sealed class CallResult<T>
    {
        public delegate void APIDispatchDelegate(T param, bool bIOFailure);
        APIDispatchDelegate m_Func;

        public static CallResult<T> Create(APIDispatchDelegate func = null) => new CallResult<T> { m_Func = func };

        /// <summary>
        /// Steamworks.NET only registers the handle here and runs the delegate later from
        /// SteamAPI.RunCallbacks; this stub invokes it inside Set and takes the stored result out
        /// once, so a second Set on the same handle gets default with bIOFailure true.
        /// </summary>
        public void Set(SteamAPICall_t hAPICall, APIDispatchDelegate func = null)
        {
            if (func != null) m_Func = func;
            bool found = SteamUGC.s_Results.Remove(hAPICall.m_SteamAPICall, out var r) && r is T;
            m_Func?.Invoke(found ? (T)r : default, !found);
        }
    }

    public static class SteamUtils
    {
        /// <summary>
        /// A fixed id here, whereas the real call returns the id of the running app.
        /// </summary>
        public static AppId_t GetAppID() => new AppId_t(480);
    }

    public static class SteamFriends
    {
        /// <summary>
        /// Only logs here; Steamworks.NET opens the page in the Steam overlay browser.
        /// </summary>
        public static void ActivateGameOverlayToWebPage(string pchURL) =>
            Debug.Log("Steam overlay (not shown here): " + pchURL);
    }

    /// <summary>The workshop in a local folder, Application.persistentDataPath/Workshop: item N lives in N/, its
    /// uploaded files in N/content/. The items the player is
    /// subscribed to are the ids listed one per line in Workshop/subscribed.txt (the Steam client's part).</summary>
    public static class SteamUGC
    {
        class Update { public ulong id; public string title, description, content, preview; public List<string> tags = new List<string>(); }

        internal static readonly Dictionary<ulong, object> s_Results = new Dictionary<ulong, object>();
        static readonly Dictionary<ulong, Update> s_Updates = new Dictionary<ulong, Update>();
        static ulong s_NextHandle = 1;

        static string Root => Path.Combine(Application.persistentDataPath, "Workshop");
        static string ItemDir(PublishedFileId_t id) => Path.Combine(Root, id.m_PublishedFileId.ToString());

        static SteamAPICall_t Call(object result)
        {
            s_Results[s_NextHandle] = result;
            return new SteamAPICall_t { m_SteamAPICall = s_NextHandle++ };
        }

        public static SteamAPICall_t CreateItem(AppId_t nConsumerAppId, EWorkshopFileType eFileType)
        {
            Directory.CreateDirectory(Root);
            ulong id = 1 + Directory.GetDirectories(Root).Select(d => ulong.TryParse(Path.GetFileName(d), out var n) ? n : 0).DefaultIfEmpty(0UL).Max();
            var fid = new PublishedFileId_t(id);
            Directory.CreateDirectory(ItemDir(fid));
            // m_bUserNeedsToAcceptWorkshopLegalAgreement is always false here, and the id is one
            // more than the largest numeric folder name (folders 3 and 7 give 8), whereas Steam
            // assigns ids itself.
            return Call(new CreateItemResult_t { m_eResult = EResult.k_EResultOK, m_nPublishedFileId = fid });
        }

        public static UGCUpdateHandle_t StartItemUpdate(AppId_t nConsumerAppId, PublishedFileId_t nPublishedFileID)
        {
            s_Updates[s_NextHandle] = new Update { id = nPublishedFileID.m_PublishedFileId };
            return new UGCUpdateHandle_t { m_UGCUpdateHandle = s_NextHandle++ };
        }

        static bool Edit(UGCUpdateHandle_t h, Action<Update> a)
        {
            if (!s_Updates.TryGetValue(h.m_UGCUpdateHandle, out var u)) return false;
            a(u);
            return true;
        }

        public static bool SetItemTitle(UGCUpdateHandle_t handle, string pchTitle) => Edit(handle, u => u.title = pchTitle);
        public static bool SetItemDescription(UGCUpdateHandle_t handle, string pchDescription) => Edit(handle, u => u.description = pchDescription);
        /// <summary>
        /// The visibility is dropped here; nothing stores it.
        /// </summary>
        public static bool SetItemVisibility(UGCUpdateHandle_t handle, ERemoteStoragePublishedFileVisibility eVisibility) => Edit(handle, u => { });
        public static bool SetItemTags(UGCUpdateHandle_t updateHandle, IList<string> pTags) => Edit(updateHandle, u => u.tags = pTags.ToList());
        public static bool SetItemContent(UGCUpdateHandle_t handle, string pszContentFolder) => Directory.Exists(pszContentFolder) && Edit(handle, u => u.content = pszContentFolder);
        public static bool SetItemPreview(UGCUpdateHandle_t handle, string pszPreviewFile) => File.Exists(pszPreviewFile) && Edit(handle, u => u.preview = pszPreviewFile);

        /// <summary>Writes the update into the item's folder: title.txt, description.txt and tags.txt as given, the
        /// content folder copied over N/content, the preview beside them.</summary>
        public static SteamAPICall_t SubmitItemUpdate(UGCUpdateHandle_t handle, string pchChangeNote)
        {
            // pchChangeNote is not stored anywhere in this stub.
            if (!s_Updates.Remove(handle.m_UGCUpdateHandle, out var u)) return Call(new SubmitItemUpdateResult_t { m_eResult = EResult.k_EResultFail });
            string dir = ItemDir(new PublishedFileId_t(u.id));
            if (!Directory.Exists(dir)) return Call(new SubmitItemUpdateResult_t { m_eResult = EResult.k_EResultFileNotFound });
            void Put(string file, string text) { if (text != null) File.WriteAllText(Path.Combine(dir, file), text); }
            Put("title.txt", u.title);
            Put("description.txt", u.description);
            Put("tags.txt", string.Join(",", u.tags));
            if (u.content != null)
            {
                string target = Path.Combine(dir, "content");
                if (Directory.Exists(target)) Directory.Delete(target, true);
                Copy(u.content, target);
            }
            if (u.preview != null) File.Copy(u.preview, Path.Combine(dir, "preview" + Path.GetExtension(u.preview)), true);
            return Call(new SubmitItemUpdateResult_t { m_eResult = EResult.k_EResultOK });
        }

        static void Copy(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (var f in Directory.GetFiles(from)) File.Copy(f, Path.Combine(to, Path.GetFileName(f)), true);
            foreach (var d in Directory.GetDirectories(from)) Copy(d, Path.Combine(to, Path.GetFileName(d)));
        }

        static IEnumerable<ulong> Subscribed()
        {
            string f = Path.Combine(Root, "subscribed.txt");
            if (!File.Exists(f)) return Enumerable.Empty<ulong>();
            return File.ReadAllLines(f).Select(l => ulong.TryParse(l.Trim(), out var n) ? n : 0).Where(n => n != 0).Distinct();
        }

        public static uint GetSubscribedItems(PublishedFileId_t[] pvecPublishedFileID, uint cMaxEntries)
        {
            uint n = 0;
            foreach (var id in Subscribed())
            {
                if (n >= cMaxEntries || n >= pvecPublishedFileID.Length) break;
                pvecPublishedFileID[n++] = new PublishedFileId_t(id);
            }
            return n;
        }

        public static uint GetItemState(PublishedFileId_t nPublishedFileID)
        {
            var s = Subscribed().Contains(nPublishedFileID.m_PublishedFileId) ? EItemState.k_EItemStateSubscribed : EItemState.k_EItemStateNone;
            if (Directory.Exists(Path.Combine(ItemDir(nPublishedFileID), "content"))) s |= EItemState.k_EItemStateInstalled;
            return (uint)s;
        }

        /// <summary>The install folder is the item's content folder; false (and no folder) when nothing was uploaded.</summary>
        public static bool GetItemInstallInfo(PublishedFileId_t nPublishedFileID, out ulong punSizeOnDisk, out string pchFolder, uint cchFolderSize, out uint punTimeStamp)
        {
            string dir = Path.Combine(ItemDir(nPublishedFileID), "content");
            punSizeOnDisk = 0; pchFolder = null; punTimeStamp = 0;
            if (!Directory.Exists(dir)) return false;
            pchFolder = dir;
            punSizeOnDisk = (ulong)Directory.GetFiles(dir, "*", SearchOption.AllDirectories).Sum(f => new FileInfo(f).Length);
            punTimeStamp = (uint)new DateTimeOffset(Directory.GetLastWriteTimeUtc(dir)).ToUnixTimeSeconds();
            return true;
        }
    }
}
