/*
 * Outcome of a send: a success flag and an error text for failures.
 */
namespace norlelio.BLL.AcceleService
{
    public class TaskResult
    {
        public bool IsSuccess { get; set; }
        public string ErrorMessage { get; set; }
    }
}
