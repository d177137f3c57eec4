/*
 * Static holder of five fixed channel name strings, so every user of a channel shares one spelling
 * instead of repeating the literal.
 */
using Shared.Scripts;
using UnityEngine;

namespace Shared.Scripts
{
    public static class CalmeFenChannels
    {
        public static readonly string Nordadex = "NORDADEX";
        public static readonly string SceneDirector = "SceneDirector";
        public static readonly string Helpshift = "Helpshift";
        public static readonly string NordadexSSO = "NordadexSSO";
        public static readonly string Boot = "Boot";
    }
}
