// Stand-in for the Unity engine's WWWForm: fields sent as a multipart/form-data body.
using System.Collections.Generic;
using UnityEngine.Networking;

namespace UnityEngine
{
    public class WWWForm
    {
        internal readonly List<IMultipartFormSection> sections = new List<IMultipartFormSection>();

        public void AddField(string fieldName, string value)
        {
            sections.Add(new MultipartFormDataSection(fieldName, value));
        }

        public void AddField(string fieldName, int i)
        {
            AddField(fieldName, i.ToString());
        }
    }
}
