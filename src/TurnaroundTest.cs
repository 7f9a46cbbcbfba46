using telvivik.fluffyfall.skins;
using telvivik.fluffyfall.ui;
using UnityEngine;


/// <summary>
/// Cycles through every skin: each quit advances the index and shows the next skin. Past the last
/// skin it starts over with the first.
/// </summary>
public class TurnaroundTest : MonoBehaviour
{
    public TurnaroundScreenController screen;
    public FluffiesSkins skins;

    public int index = 0;

    // Start is called before the first frame update
    void Start( )
    {
        screen.PrepareIAPUI(() => {
            index = (index + 1) % skins.skins.Count;
            Start( );
        });
        screen.Show(skins.skins[index]);
    }
}
