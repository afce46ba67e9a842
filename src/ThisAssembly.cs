namespace Brarovo.Front.Api.PrideNix
{
    using System;

    [System.CodeDom.Compiler.GeneratedCode("Nerdbank.GitVersioning.Tasks", "3.8.118.27059")]
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    internal static class ThisAssembly
    {
        internal const string AssemblyConfiguration = "Release";
        internal const string AssemblyFileVersion = "1.0.21.50281";
        internal const string AssemblyInformationalVersion = "1.0.21+c46954b83e";
        internal const string AssemblyName = "Brarovo.Front.Api.PrideNix";
        internal const string AssemblyTitle = "Brarovo.Front.Api.PrideNix";
        internal const string AssemblyVersion = "1.0.21.50281";
        internal const string GitCommitId = "c46954b83e7f01b884b424ca2bd970e988283f96";
        internal static readonly global::System.DateTime GitCommitAuthorDate = new global::System.DateTime(639077172270000000L, global::System.DateTimeKind.Utc);
        internal static readonly global::System.DateTime GitCommitDate = new global::System.DateTime(639077172270000000L, global::System.DateTimeKind.Utc);
        internal const bool IsPrerelease = false;
        internal const bool IsPublicRelease = false;
        internal const string RootNamespace = "Brarovo.Front.Api.PrideNix";
    }
}
