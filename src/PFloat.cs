//=================
// PFloat
//=================
//
// class for holding floats with values obfuscted in memory
// this prevents people from being able to do memory modification to the val
//

using UnityEngine;

//! a float class that obfuscates the value stored in memory.
public class PFloat
{
    //! constructor
    public PFloat()
    {
        ResetMod();
        Set( 0.0f );
    }

    //! constructor based upon a specific value
    public PFloat( float fValue )
    {
        ResetMod();
        Set( fValue );
    }

    //! set the moduloator
    private void ResetMod()
    {
        // Keeping the multiplier at least 0.01 in magnitude holds its inverse to at most 100. A
        // fresh random pair is chosen on every construction and load.
        m_fMul = 0.0f;
        while (Mathf.Abs( m_fMul ) < m_fMinMul)
        {
            m_fMul = UnityEngine.Random.Range( -1000.0f, 1000.0f );
        }
        m_fInvMul = 1.0f / m_fMul;
        m_fAdd = UnityEngine.Random.Range( -1000.0f, 1000.0f );
    }

    //! load the class from stored values
    public void Load( float fValue, float fMul, float fAdd )
    {
        // A multiplier this small marks unusable saved data, and the value becomes 0.
        if (Mathf.Abs( fMul ) < m_fMinMul)
        {
            Set( 0 );
            return;
        }
        m_fValue = fValue;
        m_fMul = fMul;
        m_fInvMul = 1.0f / fMul;
        m_fAdd = fAdd;

        float fVal = Get();

        // The value is decoded with the saved pair and then stored again under a new random pair,
        // so memory never holds the saved form.
        ResetMod();
        Set( fVal );
    }

    //! get the value from storage.
    public float Get()
    {
        return (m_fValue - m_fAdd) * m_fInvMul;
    }

    public float GetInt()
    {
        // Get can come back up to a few thousandths off a whole value that was set, so round to 2
        // places before truncating.
        float fVal = Get();
        // 4.997 rounds to 5.00 and then truncates to 5, where a plain cast would give 4.
        return (int)System.Math.Round(fVal, 2);
    }

    public float GetRoundedInt()
    {
        // Truncation is toward zero, so 2.5 gives 3 but -2.7 gives -2.
        float fVal = Get() + 0.5f;
        return (int)fVal;
    }

    //! set the value in storage.
    public void Set( float fValue )
    {
        // Multiplier 2, addend 10 and value 3 store 16, and Get gives (16 - 10) * 0.5 = 3.
        m_fValue = fValue * m_fMul + m_fAdd;
    }

    public void Add( float fAdd )
    {
        Set( Get() + fAdd );
    }

    public void Sub( float fSub )
    {
        Set( Get() - fSub );
    }

    public void Mul( float fMul )
    {
        Set( Get() * fMul );
    }

    public void Div( float fDiv )
    {
        Set( Get() / fDiv );
    }

    private float m_fValue;

    private float m_fMul;
    private float m_fInvMul;
    private float m_fAdd;

    private const float m_fMinMul = 0.01f;     // prevent the chance of the inv multiplier being too high
}
