// Stand-in for the certificate authority's web service, for local runs and tests.
// A small, binary-safe reader for multipart/form-data bodies.

using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace CaService
{
    internal static class Multipart
    {
        /// <summary>
        /// Splits a multipart/form-data body into its parts, keyed by the form field name, with the
        /// part's bytes exactly as sent. Returns null when there is no boundary or no part.
        /// </summary>
        public static Dictionary<string, byte[]> Parse(string contentType, byte[] body)
        {
            Match boundaryMatch = Regex.Match(contentType, "boundary=(?:\"([^\"]+)\"|([^;\\s]+))", RegexOptions.IgnoreCase);
            if (!contentType.StartsWith("multipart/form-data", StringComparison.OrdinalIgnoreCase) || !boundaryMatch.Success)
            {
                return null;
            }
            string boundary = boundaryMatch.Groups[1].Success ? boundaryMatch.Groups[1].Value : boundaryMatch.Groups[2].Value;
            byte[] delimiter = Encoding.ASCII.GetBytes("--" + boundary);
            byte[] nextDelimiter = Encoding.ASCII.GetBytes("\r\n--" + boundary);
            byte[] headerEnd = Encoding.ASCII.GetBytes("\r\n\r\n");

            Dictionary<string, byte[]> parts = new Dictionary<string, byte[]>();
            int position = IndexOf(body, delimiter, 0);
            while (position >= 0)
            {
                position += delimiter.Length;
                if (position + 1 < body.Length && body[position] == '-' && body[position + 1] == '-')
                {
                    break;
                }
                int headersEnd = IndexOf(body, headerEnd, position);
                if (headersEnd < 0)
                {
                    break;
                }
                string headers = Encoding.UTF8.GetString(body, position, headersEnd - position);
                int contentStart = headersEnd + headerEnd.Length;
                int contentEnd = IndexOf(body, nextDelimiter, contentStart);
                if (contentEnd < 0)
                {
                    break;
                }
                Match name = Regex.Match(headers, "Content-Disposition:[^\\r\\n]*?\\bname=\"([^\"]*)\"", RegexOptions.IgnoreCase);
                if (name.Success)
                {
                    byte[] content = new byte[contentEnd - contentStart];
                    Buffer.BlockCopy(body, contentStart, content, 0, content.Length);
                    parts[name.Groups[1].Value] = content;
                }
                position = contentEnd + 2;
            }
            return parts.Count > 0 ? parts : null;
        }

        private static int IndexOf(byte[] haystack, byte[] needle, int start)
        {
            for (int i = start; i <= haystack.Length - needle.Length; i++)
            {
                int j = 0;
                while (j < needle.Length && haystack[i + j] == needle[j])
                {
                    j++;
                }
                if (j == needle.Length)
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
