// Stand-in for UnityEngine.Scripting and UnityEngine.Serialization: the namespaces that scripts name in their usings, each with its attribute, which nothing applies here.
using System;

namespace UnityEngine.Scripting {
    public class PreserveAttribute : Attribute { }
}

namespace UnityEngine.Serialization {
    public class FormerlySerializedAsAttribute : Attribute { }
}
