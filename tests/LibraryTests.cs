/*
 * Checks library helpers directly: an AES round trip under a password, geosphere meshes and string
 * utilities. The assembly attribute below turns off parallel running for all test classes.
 */
using System.Linq;
using System.Security.Cryptography;
using Dest.Modeling;
using DUCK.Crypto;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class LibraryTests
{
    [Fact]
    public void EncryptThenDecryptGivesTheTextBackOnlyWithThePassword()
    {
        var enc = SimpleAESEncryption.Encrypt("127.0.0.1:7777", "REBFN");
        Assert.Equal("127.0.0.1:7777", SimpleAESEncryption.Decrypt(enc, "REBFN"));
        string wrong;
        // A wrong password either throws CryptographicException, counted as null, or yields other
        // text, and the test accepts both.
        try { wrong = SimpleAESEncryption.Decrypt(enc.EncryptedText, enc.IV, "ABCDE"); }
        catch (CryptographicException) { wrong = null; }
        Assert.NotEqual("127.0.0.1:7777", wrong);
    }

    [Fact]
    public void GeoSphereHasTheRadiusMoreTrianglesEachStepAndCanBeInverted()
    {
        Mesh coarse = GeoSphereGenerator.CreateGeoSphere(2f, 1, true, true, false);
        Mesh fine = GeoSphereGenerator.CreateGeoSphere(2f, 2, true, true, false);
        Assert.All(fine.vertices, v => Assert.Equal(2f, v.magnitude, 3));
        // One more subdivision step gives four times as many triangle indices.
        Assert.Equal(4 * coarse.triangles.Length, fine.triangles.Length);
        Assert.Equal(fine.vertices.Length, fine.normals.Length);
        Assert.Equal(fine.vertices.Length, fine.uv.Length);
        Assert.All(fine.uv, uv => Assert.InRange(uv.x, 0f, 1f));
        Assert.Empty(GeoSphereGenerator.CreateGeoSphere(2f, 1, false, false, false).normals);

        Mesh inverted = GeoSphereGenerator.CreateGeoSphere(2f, 1, true, true, true);
        // Inverting swaps the second and third index of the first triangle, which reverses its
        // winding, and it negates the normals.
        Assert.Equal(coarse.triangles.Take(3).ToArray(), new[] { inverted.triangles[0], inverted.triangles[2], inverted.triangles[1] });
        Assert.Equal(-coarse.normals[0], inverted.normals[0]);
    }

    [Fact]
    public void UtilStringChopsUppersTheFirstLetterAndCombinesPaths()
    {
        Assert.Equal(new[] { "abc", "def", "g" }, UtilString.Chop("abcdefg", 3));
        // The last piece holds the remainder, and a length equal to the size gives a single piece.
        Assert.Equal(new[] { "abc" }, UtilString.Chop("abc", 3));
        Assert.Equal("Hello", UtilString.UpperFirst("hELLO"));
        Assert.Equal("A", UtilString.UpperFirst("a"));
        Assert.Equal(System.IO.Path.Combine("a", "b", "c"), UtilString.CombinePaths("a", "b", "c"));
        Assert.Throws<System.ArgumentNullException>(() => UtilString.CombinePaths(null));
    }
}
