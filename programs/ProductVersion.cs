// The version of the product's programs (the assembly information of the first commit's programs is not in its files).
[assembly: System.Reflection.AssemblyVersion(Torrovio.RaltaRix.ProductVersionConsts.VERSION + ".0.0")]
