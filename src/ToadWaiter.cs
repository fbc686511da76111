/*
 * Walks a character along randomly chosen waypoint paths and now and then stops it to turn its
 * head toward the main camera. When the last waypoint of a path is reached, the next path is
 * picked from those that list that waypoint among their startPoints, and on the first pick any
 * path is allowed. LateUpdate switches between walking and staring using the stare and stareDelay
 * timers. The head's target rotation is kept in headRotation with a -90° X offset, smoothed with
 * Slerp, and the offset is undone when it is applied.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[System.Serializable]
public class ToadPath
{
    public Transform[] wayPoints;
    public Transform[] startPoints;
}

public class ToadWaiter : MonoBehaviour
{
    [Header("Main Toad Controls")]
    [SerializeField] private float toadStareDuration = 2.5f;
    [SerializeField] private float toadMoveSpeed = 1.1f;
    [SerializeField] private float toadTurnSpeed = 10f;
    [SerializeField] private float toadTurnTime = 0.3f;

    [SerializeField] private ToadPath[] paths;
    private ToadPath currentPath;
    private Transform currentPoint;
    private Vector3 rotateVelocity;

    private Vector3 rotateHeadVelocity;

    [Header("Toad Look")]
    [SerializeField] private float stareDelay;
    [SerializeField] private float stare;
    [SerializeField] private Transform head;
    [SerializeField] private float headRotateSpeed = 2f;
    [SerializeField] private Animator toadAnimator;

    private Quaternion headRotation;

    private void Start()
    {
        SetPath();
    }

    private void SetPath()
    {
        currentPath = GetRandomPath();

        currentPoint = currentPath.wayPoints[0];

        transform.position = currentPoint.position;
        // A path needs at least two waypoints, because the character starts on the first one
        // facing the second.
        transform.forward = (currentPath.wayPoints[1].position - currentPoint.position).normalized;

        // The head rotation is stored with the same -90° X offset that LateUpdate applies, so the
        // smoothing starts from the head's current pose.
        headRotation = head.rotation * Quaternion.Euler(-90f, 0f, 0f);
    }

    private void LateUpdate()
    {
        Quaternion lookAtRotation;
        Vector3 relativeLookAt = (head.position - Camera.main.transform.position).normalized;

        if (stare <= 0f)
        {
            stareDelay -= Time.deltaTime;
            // A stare begins only after the delay has run out and while the camera-to-head
            // direction stays within a dot product of -0.3 of head.up. Otherwise it tries again on
            // each later frame. The next delay is 20 to 35 seconds.
            if(stareDelay <= 0f && Vector3.Dot(relativeLookAt, head.up) >= -0.3f)
            {
                stare = toadStareDuration;
                stareDelay = Random.Range(20f, 35f);
            }

            toadAnimator.SetBool("Walk", true);
            Move();
            lookAtRotation = head.rotation * Quaternion.Euler(-90f, 0f, 0f);
        }
        else
        {
            toadAnimator.SetBool("Walk", false);
            // While staring, the walk animation stops and the head's target aims along the
            // camera-to-head direction.
            lookAtRotation = Quaternion.LookRotation(relativeLookAt, Vector3.left);
            stare -= Time.deltaTime;
        }

        headRotation = Quaternion.Slerp(headRotation, lookAtRotation, Time.deltaTime * headRotateSpeed);

        head.rotation = headRotation * Quaternion.Euler(90f, 0f, 0f);
    }

    private void Move()
    {
        Vector3 dirToPoint = (currentPoint.position - transform.position).normalized;

        // SmoothDamp eases the heading toward the waypoint over about toadTurnTime, and its turn
        // speed is capped at toadTurnSpeed.
        transform.forward = Vector3.SmoothDamp(transform.forward, dirToPoint, ref rotateVelocity, toadTurnTime, toadTurnSpeed);

        transform.position += transform.forward * toadMoveSpeed * Time.deltaTime;

        // A waypoint counts as reached within 0.5 units. At the last waypoint, SetPath picks a new
        // path while currentPoint still holds the old endpoint, then moves the character to the
        // new path's first waypoint.
        if (Vector3.Distance(transform.position, currentPoint.position) < 0.5f)
        {
            int pointIndex = System.Array.IndexOf(currentPath.wayPoints, currentPoint);

            if (pointIndex >= currentPath.wayPoints.Length - 1)
            {
                SetPath();
            }
            else
            {
                currentPoint = currentPath.wayPoints[pointIndex + 1];
            }
        }
    }

    private ToadPath GetRandomPath()
    {
        List<ToadPath> possiblePaths = new List<ToadPath>();

        foreach (ToadPath toadPath in paths)
        {
            // Unity's bool conversion is false for a missing Transform, so on the first call every
            // path qualifies.
            if (toadPath.startPoints.Contains(currentPoint) || !currentPoint)
                possiblePaths.Add(toadPath);
        }

        // The integer Random.Range excludes its maximum, so the index always falls inside
        // possiblePaths.
        int random = Random.Range(0, possiblePaths.Count);

        return possiblePaths[random];
    }
}
