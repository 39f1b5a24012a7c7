/*
 * Contract for calling the host. Each call takes a relative method name and passes the typed
 * response to a callback instead of returning it. The returned Task only signals completion.
 * IsNotConnected is a settable connectivity flag.
 */
using System;
using System.Threading.Tasks;

namespace Mint.Services
{
    public interface IServiceCaller
    {
        bool IsNotConnected { get; set; }
        Task CallHostService<TRequest, TResponse>(TRequest request, string methodName, Action<TResponse> callback);

        Task CallHostPutService<TRequest, TResponse>(TRequest request, string methodName, bool isputMethod, Action<TResponse> callback);

        /// <summary>
        /// Takes the file both as bytes and as a path, together with a separate upload address.
        /// </summary>
        Task CallUploadHostService<TRequest, TResponse>(TRequest request, string methodName, byte[] paramFileBytes, string filePath, string imageUploadingURL, Action<TResponse> callback);

        Task CallHostGetService<TResponse>(string methodName, Action<TResponse> callback);
    }
}
