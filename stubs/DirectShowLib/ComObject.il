// Stand-in: the COM class that the DirectShow stand-in's device enumerator, moniker enumerator, monikers
// and property bags derive from, so that Mono's Marshal.ReleaseComObject takes them as COM objects.
// Written in IL, since a C# [ComImport] base makes Mono print "cant resolve internal call" (../shared/DESIGN.md).
.assembly extern mscorlib { .publickeytoken = (B7 7A 5C 56 19 34 E0 89) .ver 4:0:0:0 }
.assembly DirectShowLib.ComObject { .ver 1:0:0:0 }
.module DirectShowLib.ComObject.dll

.namespace DirectShowLib
{
	.class public auto ansi import ComObject extends [mscorlib]System.Object
	{
		.custom instance void [mscorlib]System.Runtime.InteropServices.GuidAttribute::.ctor(string) = ( 01 00 24 32 43 37 42 42 32 44 35 2D 36 42 33 46 2D 34 45 34 34 2D 39 43 31 41 2D 35 44 30 41 38 42 34 45 37 46 31 31 00 00 )
		.method public hidebysig specialname rtspecialname instance void .ctor() cil managed
		{
			ldarg.0
			call instance void [mscorlib]System.Object::.ctor()
			ret
		}
	}
}
