using UnityEngine;

public class animationController : MonoBehaviour
{
    public Animator anim;
    // Start is called before the first frame update
    public string animator_parent;
    void Start()
    {
        anim = GameObject.Find(animator_parent).GetComponent<Animator>();
    }

    // Update is called once per frame
    void Update()
    {
        if(Input.GetKey(KeyCode.Mouse0))
        {
            anim.SetBool("attack", true);
        }
        else
        {
            anim.SetBool("attack", false);
        }
        if(GetComponent<move>().move_direction.magnitude > 0 )
        {
            anim.SetBool("run", true);
        }
        else
        {
            anim.SetBool("run", false);
        }
    }
}
