/*
 * Moves the player with four configurable keys, turns it toward the travel direction and keeps the
 * camera at the offset it had on Awake. Space dashes a fixed distance over dash_Duration. Dashes
 * come in groups of maxDash, and the cooldown starts either when the group is used up or when
 * dashWaitTime passes without the next dash. While dashing is true, normal movement is suppressed
 * and a new dash can't start.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class move : MonoBehaviour {
    public float speed, camfollowSpeed, rotationSpeed, dash_Duration, dash_Range, dashCooldown, dashWait, dashWaitTime;
    public Vector3 move_direction, pos_horizontalVelocity, neg_horizontalVelocity, pos_verticalVelocity, neg_verticalVelocity;
    public KeyCode up, down, right, left;
    public Camera cam;
    public Vector3 camPosRelative, currentPos;
    public GameObject rotator;
    public bool dashing,dashed;
    public int maxDash,currentDash;
    void Awake(){
        currentDash = 0;
        dashing = false; 
        camPosRelative = cam.transform.position - this.transform.position;
        move_direction = Vector3.zero;
        pos_horizontalVelocity = Vector3.zero;
        pos_verticalVelocity = Vector3.zero;
        neg_horizontalVelocity = Vector3.zero;
        neg_verticalVelocity = Vector3.zero;

    }
    void Update(){
        currentPos = this.transform.position;
        // Each key drives its own vector, so opposite keys pressed together cancel to 0.
        if (Input.GetKey(up))
        {
            pos_verticalVelocity.z = 1;

        }
        else{
            pos_verticalVelocity.z = 0; 
        }
        if (Input.GetKey(down))
        {
            neg_verticalVelocity.z = -1;
        }
        else{
            neg_verticalVelocity.z = 0;
        }
        if (Input.GetKey(right))
        {
            pos_horizontalVelocity.x = 1;
        }
        else{
            pos_horizontalVelocity.x = 0; 
        }
        if (Input.GetKey(left))
        {
            neg_horizontalVelocity.x = -1;
        }
        else
        {
            neg_horizontalVelocity.x = 0; 
        }
        move_direction = pos_horizontalVelocity + pos_verticalVelocity + neg_verticalVelocity + neg_horizontalVelocity;
        move_direction.y = 0;
        if (move_direction.magnitude > 0 && dashing == false)
        {
            // Normalizing keeps diagonal movement at the same speed as straight movement.
            this.transform.position = this.transform.position + move_direction.normalized * speed * Time.deltaTime;
            rotator.transform.forward = move_direction;
        }
        // rotationSpeed and camfollowSpeed act as per-frame Lerp fractions between 0 and 1, not as
        // rates per second.
        this.transform.rotation = Quaternion.Lerp(this.transform.rotation, rotator.transform.rotation, rotationSpeed);
        cam.transform.position = Vector3.Lerp(cam.transform.position, this.transform.position + camPosRelative, camfollowSpeed);
        
        if (Input.GetKeyDown(KeyCode.Space) && dashed == false && dashing == false && move_direction.magnitude > 0)
        {
            // With maxDash 2, the first dash sets the count to 1 and the second reaches 2, which
            // resets the count and starts dashCD.
            currentDash++;
            if (currentDash == maxDash)
            {
                currentDash = 0;
                dashed = true;
                StartCoroutine(dashCD());
            }
           
            dashing = true;
            StartCoroutine(dashCast());
            Vector3 StartLoc = this.transform.position;
            Vector3 targetLoc = this.transform.position + move_direction.normalized * dash_Range;

            StartCoroutine(dash(StartLoc,targetLoc,0, dash_Duration));
        }

        // Unused dashes expire: after dashWaitTime seconds without a dash in a partly used group,
        // the count resets and the cooldown starts anyway. dashWait restarts whenever a dash is in
        // progress or the count is 0.
        if (dashing == false && currentDash > 0)
        {
            dashWait += Time.deltaTime;
            
            if (dashWait >= dashWaitTime)
            {
                currentDash = 0;
                dashed = true;
                StartCoroutine(dashCD());
            }
        }
        else
        {
            dashWait = 0;
        }
        

    }

    public IEnumerator dash(Vector3 StartLoc, Vector3 targetLoc,float timer,float duration)
    {
        
        // Progress is timer/duration, and the last step can pass 1, which Vector3.Lerp clamps so
        // the dash ends exactly at targetLoc.
        while (timer < duration)
        {
            
            timer += Time.deltaTime;
            transform.position = Vector3.Lerp(StartLoc, targetLoc, timer/duration);
            yield return null;
        }
        
    }

    public IEnumerator dashCast()
    {
        // dashing clears after the same duration the dash coroutine runs, which re-enables normal
        // movement.
        yield return new WaitForSeconds(dash_Duration);
        dashing = false;
    }

    public IEnumerator dashCD()
    {
        yield return new WaitForSeconds(dashCooldown);
        dashed = false;
    }
}
