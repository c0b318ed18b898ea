using System.Reflection;
using RalbeLor;
using UnityEngine;
using Xunit;

public class StartTests
{
    [Fact]
    public void StartsOnTheHomeScreenWithLeagueSelected()
    {
        Play.Start();
        string screen = Play.Show();
        foreach (var label in new[] { "FREIES MATCH", "ÜBEN", "STEUERUNG", "EINSTELLUNGEN", "SCHWIERIGKEIT", "MUSIK" })
            Assert.Contains("/" + label + "/Text: " + label, screen);
        Assert.Contains("LIGA & TRAINING [button] [selected]", screen);
        Assert.Empty(Play.Errors);
    }

    // The arena's shared bevel mesh (armor and panels) is a convex cube centred on the origin: every
    // triangle that has an area must be wound to face away from the centre, or it is culled.
    [Fact]
    public void ArenaBevelMeshFacesOutward()
    {
        Play.Start();
        var mesh = (Mesh)typeof(ArenaView).GetField("bevelMesh", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Object.FindFirstObjectByType<ArenaView>());
        Vector3[] v = mesh.vertices; int[] t = mesh.triangles;
        for (int i = 0; i < t.Length; i += 3)
        {
            Vector3 a = v[t[i]], b = v[t[i + 1]], c = v[t[i + 2]], normal = Vector3.Cross(b - a, c - a);
            if (normal.sqrMagnitude > 1e-12f) Assert.True(Vector3.Dot(normal, a + b + c) > 0f, "triangle " + i / 3 + " faces inward");
        }
    }
}
