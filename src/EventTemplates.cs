/*
 * Shared delegate signatures for callbacks taking a bool, float, int, Vector3 or nothing.
 */
using UnityEngine;

public class EventTemplates {
    public delegate void BoolDelegate( bool flag );
    public delegate void FloatDelegate( float val );
    public delegate void IntDelegate( int val );
    public delegate void VectorDelegate( Vector3 vector );
    public delegate void VoidDelegate( );
}
