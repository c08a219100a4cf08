using System;
using TouchScript.Gestures;
using UnityEngine;
using UnityEngine.UI;

namespace flippant
{
    /// <summary>
    /// A touch wheel: a centre that opens and closes it, and a ring of option slots shown while it
    /// is open. The callback gets (-1, false) when the centre opens it, (-1, true) when the centre
    /// closes it, and (slot, true) when a shown slot is picked, which closes it too.
    /// </summary>
    public class PieMenu : MonoBehaviour
    {
        public PieMenuCenter Center;
        /// <summary>
        /// One slot per option; each has a TapGesture.
        /// </summary>
        public Image[] Slots;

        private Action<int, bool> myCallback;
        private bool[] myVisible;
        private bool myQOpen;

        void Awake()
        {
            myVisible = new bool[Slots.Length];
            Center.GetComponent<TapGesture>().Tapped += (object sender, EventArgs e) => { centerTapped(); };
            for (int i = 0; i < Slots.Length; i++)
            {
                int slot = i;
                Slots[i].GetComponent<TapGesture>().Tapped += (object sender, EventArgs e) => { slotTapped(slot); };
            }
            showSlots();
        }

        /// <summary>
        /// One icon per slot; a null icon leaves its slot hidden. The wheel turns to the first angle.
        /// </summary>
        public void options(Sprite[] icons, Action<int, bool> cb, params float[] turnAngles)
        {
            myCallback = cb;
            for (int i = 0; i < Slots.Length; i++)
            {
                Slots[i].sprite = i < icons.Length ? icons[i] : null;
                myVisible[i] = true;
            }
            transform.localRotation = Quaternion.Euler(0, 0, turnAngles.Length > 0 ? turnAngles[0] : 0);
            showSlots();
        }

        public void optionVisibility(params bool[] flags)
        {
            for (int i = 0; i < flags.Length && i < Slots.Length; i++)
                myVisible[i] = flags[i];
            showSlots();
        }

        public void currentIcon(Sprite icon)
        {
            Center.Icon.sprite = icon;
        }

        private void centerTapped()
        {
            myQOpen = !myQOpen;
            showSlots();
            if (myCallback != null) myCallback(-1, !myQOpen);
        }

        private void slotTapped(int slot)
        {
            if (!myQOpen) return;
            myQOpen = false;
            showSlots();
            if (myCallback != null) myCallback(slot, true);
        }

        private void showSlots()
        {
            for (int i = 0; i < Slots.Length; i++)
                Slots[i].gameObject.SetActive(myQOpen && myVisible[i] && Slots[i].sprite != null);
        }
    }

    /// <summary>
    /// The wheel's centre: the current icon and the countdown ring before choices go out.
    /// </summary>
    public class PieMenuCenter : MonoBehaviour
    {
        public Image Icon;
        public Image Timer;

        private float myDuration;
        private float myRemaining;

        public void countdownTimer(float seconds)
        {
            myDuration = myRemaining = seconds;
            Timer.fillAmount = 1;
        }

        public void stopCountdown()
        {
            myRemaining = 0;
            Timer.fillAmount = 0;
        }

        void Update()
        {
            if (myRemaining <= 0) return;
            myRemaining -= Time.deltaTime;
            Timer.fillAmount = Mathf.Max(0, myRemaining / myDuration);
        }
    }
}
