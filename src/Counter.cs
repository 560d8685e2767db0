using TMPro;
using UnityEngine;

namespace HexGame
{
    /// <summary>
    /// Play time: waits for the first accepted tap, then counts while it runs and shows the seconds
    /// on a label. The win or fail sequence stops it.
    /// </summary>
    public class Counter : MonoBehaviour
    {
        [SerializeField] private TMP_Text m_TimeText;

        public bool IsRunning { get; set; } = true;

        public bool WaitingForInputToStartTimer { get; set; } = true;

        private float m_playTime;

        private void Update()
        {
            if (IsRunning && !WaitingForInputToStartTimer)
            {
                m_playTime += Time.deltaTime;
            }

            m_TimeText.text = m_playTime.ToString("0.0");
        }
    }
}
