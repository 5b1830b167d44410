// Stand-in for Unity's Java bridge (AndroidJavaClass): a Java class, for its static fields and methods.
namespace UnityEngine
{
    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className)
        {
        }
    }
}
