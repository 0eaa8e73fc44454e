// Stand-in for the Unity engine's UnityWebRequestAsyncOperation: the yieldable handle of a sent web request, done when the reply has been applied on the loop.
namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; private set; }

        internal UnityWebRequestAsyncOperation(UnityWebRequest request)
        {
            webRequest = request;
        }

        internal void Finish()
        {
            Complete();
        }
    }
}
