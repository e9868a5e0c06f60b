/*
 * Turns address strings from requests into typed telemetry tags and bare addresses, throwing
 * TmAddrParserException with the offending text as soon as one piece fails to parse. Single
 * addresses go through ParseTmAddr, which passes the expected kind, status or analog, to
 * TmAddr.TryParse. The list methods split a comma-separated string and parse the pieces in order.
 * For null or empty input they return an empty collection, so callers never receive null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Tm.Utils;
using Belbeno.Oik.Web.Infrastructure.Models;

namespace Belbeno.Oik.Web.Features
{
    public static class TmTagsParser
    {
        public static TmAnalog ParseTmAnalog(this string tmAddrString)
        {
            return new TmAnalog(ParseTmAddr(TmType.Analog, tmAddrString));
        }

        public static TmStatus ParseTmStatus(string tmAddrString)
        {
            return new TmStatus(ParseTmAddr(TmType.Status, tmAddrString));
        }

        /// <summary>
        /// Shared by the single-item and address-list methods; the type argument tells TryParse
        /// which kind of address to accept and selects the exception's message.
        /// </summary>
        private static TmAddr ParseTmAddr(TmType type, string tmAddrString)
        {
            if (!TmAddr.TryParse(tmAddrString, out var tmAddr, type))
            {
                throw new TmAddrParserException(type, tmAddrString);
            }

            return tmAddr;
        }

        public static IReadOnlyCollection<TmStatus> ParseTmStatusList(string statuses)
        {
            // Null input stays null through the conditional split and becomes an empty array in
            // the overload below; this split keeps empty pieces, so a trailing comma hands an
            // empty string to TryParse.
            return ParseTmStatusList(statuses?.Split(','));
        }

        public static IReadOnlyCollection<TmStatus> ParseTmStatusList(IReadOnlyCollection<string> statuses)
        {
            if (statuses.IsNullOrEmpty())
                return Array.Empty<TmStatus>();

            var tmStatuses = new List<TmStatus>();

            // Parsing stops at the first bad piece, and none of the tags parsed before it are
            // returned.
            foreach (var tmAddrString in statuses)
            {
                if (!TmAddr.TryParse(tmAddrString, out var tmAddr, TmType.Status))
                {
                    throw new TmAddrParserException(TmType.Status, tmAddrString);
                }

                tmStatuses.Add(new TmStatus(tmAddr));
            }

            return tmStatuses;
        }

        public static IReadOnlyCollection<TmAnalog> ParseTmAnalogList(string analogs)
        {
            return ParseTmAnalogList(analogs?.Split(','));
        }

        public static IReadOnlyCollection<TmAnalog> ParseTmAnalogList(IReadOnlyCollection<string> analogs)
        {
            if (analogs.IsNullOrEmpty())
                return Array.Empty<TmAnalog>();

            var tmAnalogs = new List<TmAnalog>();

            foreach (var tmAddrString in analogs)
            {
                if (!TmAddr.TryParse(tmAddrString, out var tmAddr, TmType.Analog))
                {
                    throw new TmAddrParserException(TmType.Analog, tmAddrString);
                }

                tmAnalogs.Add(new TmAnalog(tmAddr));
            }

            return tmAnalogs;
        }

        /// <summary>
        /// Unlike the tag lists above, empty pieces from doubled or trailing commas are dropped
        /// before parsing, and the result holds bare addresses rather than tag objects.
        /// </summary>
        public static IReadOnlyCollection<TmAddr> ParseAnalogTmAddrAddressList(this string tmAddrString)
        {
            if(tmAddrString.IsNullOrEmpty())
                return Array.Empty<TmAddr>();

            return tmAddrString
                .Split(',', StringSplitOptions.RemoveEmptyEntries)
                .Select(addrString => ParseTmAddr(TmType.Analog, addrString))
                .ToList();
        }

        public static IReadOnlyCollection<TmAddr> ParseStatusTmAddrAddressList(this string tmAddrString)
        {
            if (tmAddrString.IsNullOrEmpty())
                return Array.Empty<TmAddr>();

            return tmAddrString
                .Split(',', StringSplitOptions.RemoveEmptyEntries)
                .Select(addrString => ParseTmAddr(TmType.Status, addrString))
                .ToList();
        }
    }
}
