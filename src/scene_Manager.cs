using UnityEngine;
using UnityEngine.SceneManagement;

public class scene_Manager : MonoBehaviour
{


    public int targetscene;
    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Mouse1) && targetscene != 7 && targetscene-2 > 0)
        {
            SceneManager.LoadScene(targetscene-2);
        }
    }
    
    public void start()
    {
        Debug.Log("hello");
        SceneManager.LoadScene(targetscene);
    }

    public void close()
    {
        Application.Quit();
    }
}
