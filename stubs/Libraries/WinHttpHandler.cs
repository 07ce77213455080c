/*
 * Stand-in for System.Net.Http.WinHttpHandler, which calls WinHTTP, a part of Windows, and throws
 * DllNotFoundException under Mono. A plain HttpClientHandler. Left out of the build on Windows,
 * where the project takes the real package.
 */
namespace System.Net.Http
{
    public class WinHttpHandler : HttpClientHandler
    {
    }
}
