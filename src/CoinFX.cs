using UnityEngine;

/// <summary>
/// Keeps the effect attached to Player's position and destroys it once LifeTime seconds have
/// passed.
/// </summary>
public class CoinFX : MonoBehaviour
{

    public float LifeTime;
    private float Timer;

    public GameObject Player;

    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        transform.position = Player.transform.position;

        Timer = Timer + Time.deltaTime;
        if (Timer > LifeTime)
        {
            Destroy(gameObject);
        }
    }
}
