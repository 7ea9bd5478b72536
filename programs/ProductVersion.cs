// The version of the product's programs, from ProductVersionConsts.
[assembly: System.Reflection.AssemblyVersion(Torrovio.RaltaRix.ProductVersionConsts.VERSION + ".0.0")]
