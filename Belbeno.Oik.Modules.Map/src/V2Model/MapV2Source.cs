/*
 * Gives the Telerik map its tile URLs by filling the {prefix}, {zoom}, {x} and {y} placeholders of
 * a URL template, for tile levels 1 to 18 with 256-pixel tiles, and sends a fixed User-Agent
 * header. When the template has {prefix}, it rotates among three subdomain letters, and the cache
 * check then ignores the first host label, so a tile stored under one prefix still matches.
 */
using System;
using System.Globalization;
using System.Net;
using System.Text.RegularExpressions;
using Telerik.Windows.Controls.Map;
using Belbeno.Oik.Modules.Map.Util;

namespace Belbeno.Oik.Modules.Map.V2Model;

    public class MapV2Source : TiledMapSource
    {
        /// <summary>
        /// The letter is chosen by (x + y) % 3; for x = 5 and y = 7 that is 12 % 3 = 0, which
        /// selects "a".
        /// </summary>
        private static readonly string[] TilePathPrefixes = { "a", "b", "c" };
        private readonly string _tileUrlFormat;
        private readonly bool _withPrefix;

        public MapV2Source(string tileUrlFormat) :
            base(1, 18, 256, 256)
        {
            _tileUrlFormat = tileUrlFormat;
            _withPrefix = tileUrlFormat.Contains("{prefix}");

            WebHeaders.Add(HttpRequestHeader.UserAgent, "OikClient10");
        }

        public override void Initialize()
        {
            // Needs no asynchronous setup, so it reports completion at once.
            RaiseInitializeCompleted();
        }

        protected override Uri? GetTile(int tileLevel, int tilePositionX, int tilePositionY)
        {
            return new Uri(
                ProtocolHelper.SetScheme(_tileUrlFormat)
                    .Replace("{prefix}", GetTilePrefix(tilePositionX, tilePositionY))
                    .Replace("{zoom}", ConvertTileToZoomLevel(tileLevel).ToString(CultureInfo.InvariantCulture))
                    .Replace("{x}", tilePositionX.ToString(CultureInfo.InvariantCulture))
                    .Replace("{y}", tilePositionY.ToString(CultureInfo.InvariantCulture)));
        }

        protected override bool IsValidCacheUri(int tileLevel, int tilePositionX, int tilePositionY, Uri uri)
        {
            // Without a prefix, the base cache check is used unchanged.
            if (_withPrefix)
            {
                var tile = GetTile(tileLevel, tilePositionX, tilePositionY);
                var regex = new Regex(@"http\:\/\/[^\.]+\.");

                return tile != null
                       && regex.Replace(uri.OriginalString, "http://") == regex.Replace(tile.OriginalString, "http://");
            }

            return base.IsValidCacheUri(tileLevel, tilePositionX, tilePositionY, uri);
        }

        private static string GetTilePrefix(int tilePositionX, int tilePositionY) =>
            TilePathPrefixes[(tilePositionX + tilePositionY) % 3];
    }
