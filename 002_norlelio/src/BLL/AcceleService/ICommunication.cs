/*
 * Contract for a channel that starts, stops and sends text messages asynchronously.
 */
using System.Threading.Tasks;

namespace norlelio.BLL.AcceleService
{
    public interface ICommunication
    {
        void Start();
        void Stop();
        Task<TaskResult> SendMessage(string message);
    }
}
