/*
 * Shows queued notification objects one at a time, keeping the list sorted so that a lower
 * priority value comes first. Only the head of the list is meant to be active. Update polls the
 * head, and once it has been deactivated, drops it and activates the next one. Add inserts an
 * object or changes its priority and re-sorts. Remove deactivates an object and takes it out of
 * the queue.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class NotificationQueue : MonoBehaviour
{
    class Entry
    {
        public GameObject gameObject;
        public int priority;
    }

    private List<Entry> list = new List<Entry>();

    void Update()
    {
        if (list.Count > 0 && list[0].gameObject.activeSelf == false)
        {
            // The current message has faded out, so activate the next one.
            list.RemoveAt(0);
            ActivateListHead();
        }
    }

    private void ActivateListHead()
    {
        if (list.Count > 0)
        {
            list[0].gameObject.SetActive(true);
        }
    }

    // Add a notification to the queue with the given priority.
    public void Add(GameObject gameObjectToAdd, int priority)
    {
        Entry entry = null;

        foreach (var e in list)
        {
            if (e.gameObject == gameObjectToAdd)
            {
                entry = e;
                break;
            }
        }

        if (entry == null)
        {
            entry = new Entry();
            entry.gameObject = gameObjectToAdd;
            // A new entry starts at -1, so any other priority makes the check below run Reorder,
            // which activates the entry if it sorts to the head.
            entry.priority = -1;
            list.Add(entry);
        }

        if (entry.priority != priority)
        {
            entry.priority = priority;
            Reorder();
        }
    }

    // Order by priority.
    void Reorder()
    {
        if (list.Count > 0)
        {
            Entry oldHead = list[0];

            IComparer<Entry> mOrderingClass = new MyOrderingClass();
            // List.Sort is not stable, so entries with equal priority may change order.
            list.Sort(mOrderingClass);

            if (oldHead != list[0])
            {
                // Readjust that current display (to the head of the new queue).
                oldHead.gameObject.SetActive(false);
            }

            // The head is activated after every sort, even when it has not changed.
            list[0].gameObject.SetActive(true);
        }
    }

    // Called from client after the notification has been read.
    public void Remove(GameObject gameObjectToRemove)
    {
        gameObjectToRemove.SetActive(false);

        Entry entry = null;

        foreach (var e in list)
        {
            if (e.gameObject == gameObjectToRemove)
            {
                entry = e;
                break;
            }
        }

        if (entry != null)
        {
            // If the removed entry was the head, the next entry becomes the head and is shown.
            list.Remove(entry);
            ActivateListHead();
        }
    }

    class MyOrderingClass : IComparer<Entry>
    {
        #region IComparer<Entry> implementation

        /// <summary>
        /// Subtraction sorts ascending. For priorities 1 and 3 it returns -2, so priority 1 goes
        /// first.
        /// </summary>
        public int Compare(Entry x, Entry y)
        {
            // The comparison.
            return x.priority - y.priority;
        }

        #endregion
    }
}
