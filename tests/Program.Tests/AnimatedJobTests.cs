using System.IO;
using UnityEngine;
using Xunit;

// Animated mannequins (D19): catalog item 1020's bundle (assets/520.json) holds a skinned body and three clips in this
// order: idle, walk, wave → one animated variant per clip, "0" idle, "1" walk, "2" wave; the item starts on idle.
[Collection("api")]
public class AnimatedJobTests : SceneTest
{
    public AnimatedJobTests(ApiFixture fixture) : base(fixture) { }


    /// <summary>
    /// Reads the name of the clip the current variant plays. The cast throws if that variant is not
    /// an IAnimatedVariant.
    /// </summary>
    static string Clip(AnimatedItem item) => ((IAnimatedVariant)item.VisualRepresentation.CurrentVariant).AnimationClip.name;

    [Fact]
    public void D19_D37_NextVariantPlaysTheNextClipAndUndoGoesBack()
    {
        OpenGuideline(Fixture.V5Session());
        Console($"CreateItem(1020, Vector3(0,0,0), Quaternion(0,0,0,1), {SceneManager.GetInstance().GetRootNode().m_id}, Default, false, null)\n");
        AnimatedItem mannequin = null;
        // The item appears and loads asynchronously, so the clip is read only once IsLoaded holds,
        // within the 10 given to RunUntil.
        Assert.True(RunUntil(() => (mannequin = Object.FindObjectOfType<AnimatedItem>()) != null && mannequin.IsLoaded, 10));
        Assert.Equal("idle", Clip(mannequin));
        Console($"SetNextVariant({mannequin.m_id})\n");
        Assert.Equal("walk", Clip(mannequin));
        // AnimIndex follows the bundle's clip order, so walk is 1.
        Assert.Equal(1, ((LORREDOR.Displayer.Items.Model.AnimatedItemModel)mannequin.Model).AnimIndex);
        Console("Undo()\n");
        Assert.Equal("idle", Clip(mannequin));
    }
}
