/*
 * Sets the sword's rotate and follow speeds once, at start, from one base value.
 */
using UnityEngine;

public class swordEntity : MonoBehaviour
{
    public float rotatespeed;
    public float followspeed;

    public float basevalue;
    public float rotateMultiplier;
    public float followMutiplier;


    void Start()
    {
        // For example, base 2 times multiplier 3 gives speed 6.
        rotatespeed = basevalue * rotateMultiplier;
        followspeed = basevalue * followMutiplier;
    }

    void Update()
    {
   
    }
}
