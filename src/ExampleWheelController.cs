/*
 * Spins a rigidbody wheel around its local X axis with the arrow keys and passes its spin speed to
 * a material value on an optional renderer.
 */
using UnityEngine;

public class ExampleWheelController : MonoBehaviour {
    Rigidbody m_Rigidbody;
    public float acceleration;
    public Renderer motionVectorRenderer;

    static class Uniforms
    {
        internal static readonly int _MotionAmount = Shader.PropertyToID("_MotionAmount");
    }

    void Start( )
    {
        m_Rigidbody = GetComponent< Rigidbody >( );
        m_Rigidbody.maxAngularVelocity = 100.0f;
    }

    void Update( )
    {
        if (Input.GetKey( KeyCode.UpArrow ))
            m_Rigidbody.AddRelativeTorque( new Vector3( -1f * acceleration, 0, 0 ), ForceMode.Acceleration );
        else if (Input.GetKey( KeyCode.DownArrow ))
            m_Rigidbody.AddRelativeTorque( new Vector3( 1f * acceleration, 0, 0 ), ForceMode.Acceleration );

        // Divides by the 100 rad/s cap set in Start and then clamps to ±0.25; for example, an
        // angular velocity of -20 gives 0.2.
        float motionAmount = -m_Rigidbody.angularVelocity.x / 100.0f;
        if ( motionVectorRenderer )
            motionVectorRenderer.material.SetFloat( Uniforms._MotionAmount, Mathf.Clamp( motionAmount, -0.25f, 0.25f )  );
    }
}
