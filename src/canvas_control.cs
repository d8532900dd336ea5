using UnityEngine;

public class canvas_control : MonoBehaviour
{
    public Canvas popUp;
    // Start is called before the first frame update
    void Start()
    {
        popUp.enabled = false;
    }

    // Update is called once per frame
    public float range;
    void Update()
    {
        if (Vector3.Distance(transform.position, GameManager.Instance.PlayerController.transform.position) < range)
        {
            popUp.enabled = true;
        }
        else
        {
            popUp.enabled = false;
        }
    }
}
