/*
 * Checks that MaterialFactory builds one material per shader name, naming it "PostFX - " plus the
 * part after the last slash, and hands out that same instance until Dispose.
 */
using System;
using UnityEngine;
using UnityEngine.PostProcessing;
using Xunit;

// The post-processing library's material cache.
public class MaterialFactoryTests
{
	[Fact]
	public void OneMaterialPerShaderUntilDisposed()
	{
		using Session session = new Session();
		Shader bloom = Host.RegisterAsset("Hidden/Post FX/Bloom", () => new Shader());
		using MaterialFactory factory = new MaterialFactory();
		Material material = factory.Get("Hidden/Post FX/Bloom");
		Assert.Same(bloom, material.shader);
		Assert.Equal("PostFX - Bloom", material.name);
		Assert.Same(material, factory.Get("Hidden/Post FX/Bloom"));

		factory.Dispose();
		session.Run(Session.k_fFrame);
		// After Dispose and one frame the material compares equal to null, as a destroyed Unity
		// object does, and the next Get builds a new one.
		Assert.True(material == null);
		Material fresh = factory.Get("Hidden/Post FX/Bloom");
		Assert.NotSame(material, fresh);
		Assert.True(fresh != null);
	}

	[Fact]
	public void UnknownShaderThrowsAndCachesNothing()
	{
		using Session session = new Session();
		using MaterialFactory factory = new MaterialFactory();
		ArgumentException error = Assert.Throws<ArgumentException>(() => factory.Get("Hidden/Post FX/Fog"));
		Assert.Equal("Shader not found (Hidden/Post FX/Fog)", error.Message);
		// The failed Get cached nothing, so registering the shader afterwards lets the same name
		// succeed.
		Host.RegisterAsset("Hidden/Post FX/Fog", () => new Shader());
		Assert.Equal("PostFX - Fog", factory.Get("Hidden/Post FX/Fog").name);
	}
}
