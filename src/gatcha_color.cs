/*
 * Picks one colour pair at random from the serialized Colors list at Start and, every frame,
 * writes it into the shared gradient materials and the logo. The fixed StaticColor1 and
 * StaticColor2 go to the particle, star and cache materials. ExecuteInEditMode makes Start and
 * Update run in the editor as well, so the materials follow inspector edits without entering play
 * mode.
 */
using UnityEngine;

[System.Serializable]
public class ColorElements
{
    public Color Color1;
    public Color Color2;
}


[ExecuteInEditMode]
public class Gatcha_Color : MonoBehaviour {
    public Color StaticColor1;
    public Color StaticColor2;
    public Color Color1;
    public Color Color2;

    public int RandomValue;

    public ColorElements [] Colors;

    public Material[] Materials;
    public Material[] ParticlesMaterials;

    public Material Cache;
    public Material Star;
    public Material Grade;
    public Material Logo;

    public Camera GatchaCamera;

    void Start () {
        RandomColor();
    }

    void RandomColor()
    {
        // The int overload of Random.Range excludes the upper bound, so three entries give an
        // index of 0, 1 or 2. An empty Colors array leaves no valid index for Update to read.
        RandomValue = Random.Range(0, Colors.Length);
    }

    void Update () {
        // RandomValue is public and is reread every frame, so a value typed in the inspector takes
        // effect at once.
        Color1 = Colors[RandomValue].Color1;
        Color2 = Colors[RandomValue].Color2;

        for(int i = 0; i < Materials.Length; i++)
        {
            Materials[i].SetColor("_Color1", Color1);
            Materials[i].SetColor("_Color2", Color2);
        }
        Logo.SetColor("_Color1", Color1);
        Logo.SetColor("_Color2", Color2);

        for(int i = 0; i < ParticlesMaterials.Length; i++)
        {
            ParticlesMaterials[i].SetColor("_Color", StaticColor1);
        }

        Star.SetColor("_Color1", StaticColor1);
        Cache.SetColor("_Color1", StaticColor2);
    }

}
