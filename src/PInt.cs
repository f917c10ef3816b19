using UnityEngine;

// int class that stores info in memory and prevent memory editing.
public class PInt {

    // constructor
    public PInt()
    {
        ResetMod();
        Set(0);
    }

    // constructor
    public PInt( int nValue )
    {
        ResetMod();
        Set(nValue);
    }

    // pick a new modulator for the obfuscator.  This prevents memory editing from being quite so
    // easy.
    private void ResetMod()
    {
        // The mod is kept nonzero. A zero mod would store the value as it is, and Load treats zero
        // as no saved data.
        m_nMod = 0;
        while (m_nMod == 0)
        {
            // The range is 1 to 2^30.
            m_nMod = (int)UnityEngine.Random.Range(1.0f, 1024 * 1024 * 1024);
        }
    }

    // get the modulator value
    public int GetMod() { return m_nMod; }
    // get raw value
    public int GetRaw() { return m_nValue; }

    // load up class based on serialised info
    public void Load(int nValue, int nMod)
    {
        if (nMod == 0)
        {
            Set(0);
            return;
        }
        m_nMod = nMod;
        m_nValue = nValue;
            
        // XOR with the same mod restores the value exactly: 5 xor 3 stores 6, and 6 xor 3 gives 5.
        // The value is then stored again under a fresh mod.
        int nVal = Get();

        ResetMod();
        Set(nVal);
    }

    // retrieve obfuscated value as int
    public int Get() { return m_nValue ^ m_nMod; }
    // set value
    public void Set(int nValue) { m_nValue = nValue ^ m_nMod; }
    // set value
    public void Set( float fValue ) { Set( (int)fValue ); }

    // helper methods
    public void Add(int nAdd) { Set(Get() + nAdd); }
    /// <summary>
    /// Arithmetic wraps on overflow in the default unchecked context, and Div by 0 throws.
    /// </summary>
    public void Sub(int nSub) { Set(Get() - nSub); }
    public void Mul(int nMul) { Set(Get() * nMul); }
    public void Div(int nDiv) { Set(Get() / nDiv); }

    private int m_nValue;
    private int m_nMod;
}
