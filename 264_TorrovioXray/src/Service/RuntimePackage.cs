/*
 * Declares the internal contracts for reading a deployed package: a string serializer, the kinds
 * of files a package holds, a disposable package exposing its name, manifest, parts and text
 * content, and a provider that opens or creates the package stream.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.IO.Packaging;
using static Torrovio.Xray.Service.FileHeaderEntity35;

namespace Torrovio.Xray.Service
{
    internal interface ISerializerService35
    {
        String Serialize(Object instance);
        Object Deserialize(String data, Type type);
        T Deserialize<T>(String data);
    }
    internal enum PackageFileType35
    {
        DesignComponent,
        Context,
        ProjectSettings,
        Manifest,
        Asset,
        ProjectAsset,
        Binary,
        Text,
        Overrides,
        Miscellaneous,
        Resource
    }
    internal interface IRuntimePackage35 : IDisposable
    {
        String Name { get; }
        PackageManifest35 GetManifest();


        PackagePart GetPart(String path);

        Boolean TryGetTextContent(String fileId, out String data);
    }
    internal interface IStreamProvider35
    {
        Stream OpenStream();
        Stream CreateStream();
    }
}
