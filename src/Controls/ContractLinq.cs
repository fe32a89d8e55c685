#nullable enable

using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace Teldetix
{
    public static class ContractLinq
    {
        /// <summary>
        /// States that value is not null here, for the nullable analysis; checked in debug builds.
        /// </summary>
        public static void AssumeNotNull<T>([NotNull] T? value)
            where T : class
        {
            Debug.Assert(value != null);
        }
    }
}
