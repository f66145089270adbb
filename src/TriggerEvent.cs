/*
 * On every enable, waits m_wait seconds, fires the UnityEvent, then destroys or deactivates its
 * own GameObject. Disabling it resets the trigger, and re-enabling starts the delay again.
 */
using UnityEngine;
using UnityEngine.Events;

public class TriggerEvent : MonoBehaviour
{
    public UnityEvent m_event;
    public bool m_destroyAfter;
    public float m_wait;

    void OnEnable()
    {
        Invoke("ActivateTarget", m_wait);
    }

    void ActivateTarget()
    {
        // Only persistent listeners (set in the inspector) are counted, so listeners added only at
        // runtime never get invoked.
        if (m_event != null && m_event.GetPersistentEventCount() > 0)
        {
            m_event.Invoke();
        }

        if (m_destroyAfter)
        {
            Destroy(gameObject);
        }
        else
        {
            gameObject.SetActive(false);
        }
    }
}
