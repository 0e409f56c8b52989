/*
 * Tilts the camera toward the device's gravity direction each frame. Update passes the gyroscope's
 * gravity vector to updateCameraRotation, which measures how far that vector leans away from
 * m_defaultGravityDirection around the vertical and horizontal axes and caps each angle.
 * rotateCamera then turns the transform at most one fixed step per axis per frame toward that
 * target. Awake must run first to normalize the reference direction and switch the gyroscope on.
 */
using UnityEngine;

public class CameraGyroMovement : MonoBehaviour
{
    #region variables

    /// <summary>
    /// Sum of the steps already applied on each axis, compared against each new target so that only
    /// the remaining gap is turned.
    /// </summary>
    private Vector3 m_currentRotation;

    [SerializeField]
    private float m_maxRotateX = 1.0f;

    [SerializeField]
    private float m_maxRotateY = 3.0f;

    [SerializeField]
    private float m_rotateXThreshold = 0.1f;

    [SerializeField]
    private float m_rotateYThreshold = 0.3f;

    [SerializeField]
    private float m_rotateXStep = 0.1f;

    [SerializeField]
    private Vector3 m_defaultGravityDirection = new Vector3(0.0f, -1.0f, -1.0f);

    #endregion

    void Awake()
    {
        m_defaultGravityDirection.Normalize();
        Input.gyro.enabled = true;
        m_currentRotation = Vector3.zero;
    }

    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {        
        updateCameraRotation( Input.gyro.gravity );
    }


    Vector3 updateCameraRotation( Vector3 vGravity )
    {
		// Both vectors are projected onto the XZ plane for the Y angle and onto the YZ plane for
		// the X angle. Vector3.Angle is unsigned, so the normalized cross product's y or x gives
		// the sign (+1, −1, or 0 when the vectors are parallel). The result is capped: a 10° lean
		// with m_maxRotateY 3 gives ±3, and a 2° lean gives ±2.
		vGravity = vGravity.normalized;
    	
		// 垂直軸基準の斜め設定ベクトル
		Vector3 refV = new Vector3(
			Vector3.Dot( m_defaultGravityDirection, Vector3.right ), 
			0, 
			Vector3.Dot( m_defaultGravityDirection, Vector3.forward ) );
		
		
		// 角度を取得
		Vector3 wkV = new Vector3(
			Vector3.Dot( vGravity, Vector3.right ), 
			0,  // 無視
			Vector3.Dot( vGravity, Vector3.forward ) );
		// 角度取得
		float angleY = Vector3.Angle(refV, wkV);

		// 上下反転用の係数
		float kankeiY = Vector3.Cross( refV, wkV ).normalized.y;

		// 最大角度制限
		angleY = ( Mathf.Abs(angleY) < m_maxRotateY )? angleY * kankeiY : m_maxRotateY * kankeiY;
		
		
		
		// 垂直軸基準の斜め設定ベクトル
		refV = new Vector3(
			0, 
			Vector3.Dot( m_defaultGravityDirection, Vector3.up ), 
			Vector3.Dot( m_defaultGravityDirection, Vector3.forward ) );
		
		
		// 角度を取得
		wkV = new Vector3(
			0,  // 無視
			Vector3.Dot( vGravity, Vector3.up ), 
			Vector3.Dot( vGravity, Vector3.forward ) );
		// 角度取得
		float angleX = Vector3.Angle(refV, wkV);

		// 上下反転用の係数
		float kankeiX = Vector3.Cross( refV, wkV ).normalized.x;

		// 最大角度制限
		angleX = ( Mathf.Abs(angleX) < m_maxRotateX )? angleX * kankeiX : m_maxRotateX * kankeiX;
		
		
		Vector3 destRotation = new Vector3( angleX, angleY, 0.0f );


		rotateCamera( destRotation );

		return destRotation;
    }
    
    void rotateCamera(Vector3 destRotation)
    {
    	// XY軸のみ対応
    	// 現在の回転と目標の回転とを比較する
    	Vector3 v = destRotation - m_currentRotation;
    	// An axis turns only when its gap exceeds the threshold, so the camera creeps toward the
    	// target over several frames and ignores small jitter. With target x 0.5, current 0 and
    	// threshold 0.1, one step of 0.1 is applied and current becomes 0.1. RotateAround uses the
    	// camera's own position, so the camera turns in place.
    	Vector3 pos = transform.position;
    	
    	// X軸を回転
    	if(v.x > m_rotateXThreshold)
    	{
			this.transform.RotateAround(pos, Vector3.right, m_rotateXStep);
			m_currentRotation += (Vector3.right * m_rotateXStep);
    	}
    	else if(v.x < -m_rotateXThreshold)
    	{
			this.transform.RotateAround(pos, Vector3.left, m_rotateXStep);
			m_currentRotation += (Vector3.left * m_rotateXStep);
    	}
    	
    	// Y軸を回転
    	if(v.y > m_rotateYThreshold)
    	{
			this.transform.RotateAround(pos, Vector3.up, m_rotateXStep);
			m_currentRotation += (Vector3.up * m_rotateXStep);
    	}
    	else if(v.y < -m_rotateYThreshold)
    	{
			this.transform.RotateAround(pos, Vector3.down, m_rotateXStep);
			m_currentRotation += (Vector3.down * m_rotateXStep);
    	}
    }
}
