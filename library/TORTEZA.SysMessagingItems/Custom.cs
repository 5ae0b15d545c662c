/*
 * Holds two strings of repeat start and end dates plus an integer duration, each exposed through a
 * plain get/set property with no checks. Dispose releases the two strings but leaves the duration
 * as it is.
 */
using System;
using System.Runtime.CompilerServices;

namespace TORTEZA.SysMessagingItems;

/// <summary>
/// Serializable makes the three private fields the serialized form, so renaming or retyping them
/// changes that form.
/// </summary>
[Serializable]
public class Custom : IDisposable
{
    private string m_strRepeatStartDates;

    private string m_strRepeatEndDates;

    /// <summary>
    /// Stays 0 until set, and the setter checks no unit or range.
    /// </summary>
    private int m_intDuration;

    public string RepeatStartDates
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get
        {
            return m_strRepeatStartDates;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        set
        {
            m_strRepeatStartDates = value;
        }
    }

    public string RepeatEndDates
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get
        {
            return m_strRepeatEndDates;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        set
        {
            m_strRepeatEndDates = value;
        }
    }

    public int Duration
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get
        {
            return m_intDuration;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        set
        {
            m_intDuration = value;
        }
    }

    /// <summary>
    /// Clears only the two strings, so Duration keeps its value. No disposed flag is kept, so the
    /// object can still be used and reassigned afterwards.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Dispose()
    {
        if (this != null)
        {
            m_strRepeatStartDates = null;
            m_strRepeatEndDates = null;
        }
    }
}
