using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SplashLoading : MonoBehaviour
{
    [SerializeField] private GameObject[] _dots;

    private void Awake()
    {
        StartCoroutine(ShowLoadingDots());
    }

    private IEnumerator ShowLoadingDots()
    {
        while (true)
        {
            for (int i = 0; i < _dots.Length; i++)
            {
                _dots[i].SetActive(i <= _index);
            }

            _index++;
            if (_index >= _dots.Length)
            {
                _index = -1;
            }

            yield return Yielders.Get(0.05f);
        }
    }

    private int _index = -1;
}
