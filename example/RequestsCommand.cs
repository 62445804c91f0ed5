/*
 * Posts each file twice through a request handler whose one behaviour returns a file's size, and
 * reports whether each answer was computed or cached. When PostRequest returns null, size is read
 * at once, so the result must already have been delivered through the return delegate during that
 * call. A non-null request is waited on for 30 s while it is posted with a 60 s timeout. Any abort
 * or missing answer makes the exit code 1.
 */
using System;
using System.IO;
using System.Threading;
using Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.Utilities.AsyncRequest;

namespace Example
{
    /// <summary>
    /// requests &lt;file&gt;...: posts each file twice through an AsyncRequestHandler whose behaviour
    /// reads the file and returns its length; prints each size and whether it came from the cache.
    /// </summary>
    internal static class RequestsCommand
    {
        public static int Run(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: Example.exe requests <file>...");
                return 2;
            }

            int aborted = 0;
            AsyncRequestHandler handler = new AsyncRequestHandler(1, 4, ThreadPriority.Normal);
            try
            {
                handler.AddBehaviour("size", null, (target, ressource, prepared) => File.ReadAllBytes((string)ressource).Length, null);
                for (int i = 1; i < args.Length; i++)
                {
                    for (int pass = 0; pass < 2; pass++)
                    {
                        object size = null;
                        // The return delegate stores the behaviour's result, kept under
                        // s_ExecutionResult.
                        IRequestController request = handler.PostRequest("size", "files", args[i],
                            results => size = results[AsyncRequestHandler.s_ExecutionResult], RequestOptions.None, null, 60000);

                        if (request == null)
                        {
                            Console.WriteLine("{0}: {1} bytes (cached)", args[i], size);
                        }
                        else if (request.Wait(30000) && request.State != RequestState.Aborted)
                        {
                            Console.WriteLine("{0}: {1} bytes (computed)", args[i], size);
                        }
                        else
                        {
                            Console.WriteLine(request.State == RequestState.Aborted ? "{0}: aborted" : "{0}: no answer", args[i]);
                            aborted++;
                        }
                    }
                }
            }
            finally
            {
                // Shutdown comes before Dispose and both run even when a behaviour throws.
                handler.Shutdown();
                handler.Dispose();
            }

            return aborted == 0 ? 0 : 1;
        }
    }
}
