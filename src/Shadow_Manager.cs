/*
 * Makes a shadow follow the player: this object's local height eases toward the player's world
 * height, while its first child eases toward the player, faces back at this object, and keeps only
 * its yaw turned 180 degrees.
 */
using UnityEngine;

public class Shadow_Manager : MonoBehaviour {

    public GameObject Player;

    private GameObject Projector;

    void Start()
    {
        Projector = transform.GetChild(0).gameObject;
    }

    void Update () {

        transform.localPosition = new Vector3(0, Mathf.Lerp(transform.localPosition.y, Player.transform.position.y, Time.deltaTime * 20.0f), 0);

        Projector.transform.position = Vector3.Lerp(Projector.transform.position, Player.transform.position, Time.deltaTime * 20.0f);

        Projector.transform.LookAt(transform.position);

        Projector.transform.eulerAngles = new Vector3(0, Projector.transform.eulerAngles.y + 180.0f, 0);

    }

}
