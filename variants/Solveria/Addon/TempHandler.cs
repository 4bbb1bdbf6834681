/*
 * Serves the local temporary directory over HTTP: the query's "path" picks an entry under it, and
 * "type" chooses listing or deleting a directory, or streaming, deleting or describing a file.
 * Handle resolves and checks the path, then sends existing directories to HandleDir and everything
 * else to HandleFile; both reply through the callback and share FileInfoToJson for entry metadata.
 */
using MelroBex;
using MelroBex.Handlers;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Web;

namespace Solveria.Addon
{
    class TempHandler : AddonHandlerBase
    {
        /// <summary>
        /// The route matches URLs under temp, but the target entry is read from the query string,
        /// not from the URL path.
        /// </summary>
        public TempHandler(RevitAddon addon) : base(addon, "temp/(path*)") { }
        public override void Handle(HTTPRequest aRequest, HTTPRequestCallback callback)
        {
            var path = aRequest.GetUri().LocalPath;
            if (!path.StartsWith("/temp"))
            {
                callback.Completed(HttpStatusCode.BadRequest, "", "");
                return;
            }

            var parameters = HttpUtility.ParseQueryString(aRequest.GetUri().Query);

            // A missing "path" means the temp directory itself.
            path = parameters.Get("path");
            if (path is null)
            {
                path = "";
            }

            var resultPath = Path.GetTempPath();
            if (path.Length > 0)
            {
                resultPath += path;
            }
            // GetFullPath resolves ".." segments before the prefix test, so a path such as "..\x"
            // resolves outside the temp directory and is answered with 400.
            resultPath = Path.GetFullPath(resultPath);

            if (!resultPath.StartsWith(Path.GetTempPath()))
            {
                callback.Completed(HttpStatusCode.BadRequest, "Invalid path parameter", "");
                return;
            }

            // Anything that is not an existing directory, including a path that does not exist,
            // goes to the file branch.
            if (Directory.Exists(resultPath))
            {
                HandleDir(parameters, callback, resultPath);
            }
            else
            {
                HandleFile(parameters, callback, resultPath);
            }
        }

        private void HandleDir(NameValueCollection parameters, HTTPRequestCallback callback, string path)
        {
            var type = parameters.Get("type");
            JToken res;
            // Directory.Delete without the recursive flag removes only an empty directory and
            // throws otherwise.
            if (type == "delete")
            {
                Directory.Delete(path);
                res = new JObject
                {
                    ["result"] = "ok",
                };
            }
            else
            {
                var arr = new JArray();
                foreach (var entry in Directory.EnumerateFileSystemEntries(path))
                {
                    var fi = PathInfo(entry);
                    arr.Add(FileInfoToJson(fi));
                }
                res = arr;
            }
            callback.Completed(HttpStatusCode.OK, res);
        }

        private static FileSystemInfo PathInfo(string path)
        {
            if (Directory.Exists(path))
            {
                return new DirectoryInfo(path);

            }
            else
            {
                return new FileInfo(path);
            }
        }
        /// <summary>
        /// Size is 0 for directories; modified is the last write time in Unix seconds.
        /// </summary>
        private JObject FileInfoToJson(FileSystemInfo fi)
        {
            return new JObject
            {
                ["name"] = fi.Name,
                ["type"] = fi is DirectoryInfo ? "dir" : "file",
                ["size"] = (fi as FileInfo)?.Length ?? 0,
                ["modified"] = new DateTimeOffset(fi.LastWriteTime).ToUnixTimeSeconds(),
            };
        }

        private void HandleFile(NameValueCollection parameters, HTTPRequestCallback callback, string path)
        {
            var type = parameters.Get("type");
            if (type == "get")
            {
                // Offset defaults to 0, and an unparsable value also leaves it 0; a missing or
                // unparsable size means reading to the end of the file.
                long offset = 0;
                long totalBytesLeft = Int64.MaxValue;

                var val = parameters.Get("offset");
                if (val != null)
                {
                    Int64.TryParse(val, out offset);
                }

                val = parameters.Get("size");
                if (val != null && !Int64.TryParse(val, out totalBytesLeft))
                {
                    totalBytesLeft = Int64.MaxValue;
                }

                var buffer = new byte[65529];

                using (var fs = File.OpenRead(path))
                {
                    fs.Seek(offset, SeekOrigin.Begin);
                    using (var output = callback.CompletedAsynchronously(HttpStatusCode.OK, ""))
                    {
                        // Copies in buffer-sized chunks until size bytes are sent or the file
                        // ends. Example: offset 100 and size 70000 give one read of 65529 bytes,
                        // then one of 4471. A size of 0 or less sends an empty body.
                        while (totalBytesLeft > 0)
                        {
                            int numBytesRead = fs.Read(buffer, 0, (int)Math.Min(buffer.Length, totalBytesLeft));
                            if (numBytesRead <= 0)
                            {
                                break;
                            }
                            totalBytesLeft -= numBytesRead;
                            output.Write(buffer, 0, numBytesRead);
                        }
                    }
                }
            }
            else if (type == "delete")
            {
                var fi = PathInfo(path);
                fi.Delete();
                callback.Completed(HttpStatusCode.OK, new JObject
                {
                    ["result"] = "ok",
                });
            }
            else if (type is null || type == "" || type == "info")
            {
                // A missing or empty type returns the entry's metadata; any other unknown value
                // throws.
                var fi = new FileInfo(path);
                callback.Completed(HttpStatusCode.OK, FileInfoToJson(fi));
            }
            else { throw new Exception("Unknown action type: " + type); }
        }
    }
}
