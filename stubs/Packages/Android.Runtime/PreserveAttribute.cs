// Stand-in for Mono.Android's Android.Runtime.PreserveAttribute, which keeps members from the
// linker on Android; a netstandard library cannot reference Mono.Android.
using System;

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.All)]
    public sealed class PreserveAttribute : Attribute
    {
        public bool AllMembers;
    }
}
