/*
 * Each LateUpdate, after the frame's Update and animation, copies the target bone's world
 * position, and its rotation turned -90 degrees about Y, onto this object.
 */
using UnityEngine;

public class FollowBone : MonoBehaviour
{
    public Transform targetBone;

    public void SetTargetBone(Transform bone)
    {
        this.targetBone = bone;
    }

    void EnableFollow(bool allowFollow)
    {
    }

    void Update()
    {
    }

    // Update is called once per frame
    void LateUpdate()
    {
        if (targetBone)
        {
            this.transform.position = targetBone.position;
            this.transform.rotation = targetBone.rotation * Quaternion.Euler(0, -90.0f, 0);
        }
    }
}
