using Facepunch.Steamworks;
using UnityEngine;
using UnityEngine.UI;

namespace Shared.Scripts.Services
{
    /// <summary>
    /// Shows a Steam user's avatar on the RawImage beside it. Nothing changes when Steam is not
    /// running or has no avatar for the user.
    /// </summary>
    [RequireComponent(typeof(RawImage))]
    public class SteamAvatar : MonoBehaviour
    {
        private ulong _requested;

        public void Fetch(ulong uid)
        {
            _requested = uid;
            var client = Client.Instance;
            if (client == null || !client.IsValid)
            {
                return;
            }
            client.Friends.GetAvatar(Friends.AvatarSize.Large, uid, image => OnAvatar(uid, image));
        }

        private void OnAvatar(ulong uid, AvatarImage image)
        {
            // A pooled cell may show another friend by the time the avatar arrives, or be gone.
            if (this == null || uid != _requested || image == null || image.IsError)
            {
                return;
            }

            // Steam gives the top row first; a texture starts from the bottom row.
            var pixels = new Color32[image.Width * image.Height];
            for (int y = 0; y < image.Height; y++)
            {
                for (int x = 0; x < image.Width; x++)
                {
                    int i = (y * image.Width + x) * 4;
                    pixels[(image.Height - 1 - y) * image.Width + x] = new Color32(image.Data[i], image.Data[i + 1], image.Data[i + 2], image.Data[i + 3]);
                }
            }

            var texture = new Texture2D(image.Width, image.Height, TextureFormat.RGBA32, false);
            texture.SetPixels32(pixels);
            texture.Apply();
            GetComponent<RawImage>().texture = texture;
        }
    }
}
