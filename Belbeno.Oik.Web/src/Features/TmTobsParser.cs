/*
 * Parses model-object addresses with Tob.TryParse, one at a time or from a comma-separated list,
 * throwing TobParserException with the failing text. A null or empty list gives an empty
 * collection.
 */
using System;
using System.Collections.Generic;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Tm.Utils;
using Belbeno.Oik.Web.Infrastructure.Models;

namespace Belbeno.Oik.Web.Features
{
    public static class TmTobsParser
    {
        public static Tob ParseTob(string tobString)
        {
            if (!Tob.TryParse(tobString, out var tob))
            {
                throw new TobParserException(tobString);
            }

            return tob;
        }

        public static IReadOnlyCollection<Tob> ParseTobList(string tobsString)
        {
            // The split keeps empty pieces, so a trailing comma sends an empty string to TryParse;
            // the first piece that fails stops the loop.
            return ParseTobList(tobsString?.Split(','));
        }

        public static IReadOnlyCollection<Tob> ParseTobList(IReadOnlyCollection<string> tobsStrings)
        {
            if (tobsStrings.IsNullOrEmpty())
                return Array.Empty<Tob>();

            var tobs = new List<Tob>();

            foreach (var tobString in tobsStrings)
            {
                if (!Tob.TryParse(tobString, out var tob))
                {
                    throw new TobParserException(tobString);
                }

                tobs.Add(tob);
            }

            return tobs;
        }
    }
}
