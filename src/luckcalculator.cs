using System.Collections.Generic;
using UnityEngine;

public class luckcalculator : MonoBehaviour
{
    public int RightFluffy;
    public int TotalCounter;
    public bool[] Fluffy;
    public List<int> Value;

    public int Counter;
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        // Each frame draws one random slot until every slot is filled. Counter counts all draws,
        // including repeats, so a pass over 3 slots might take 5 draws.
        if (RightFluffy < Fluffy.Length)
        {
            var x = Random.Range(0, Fluffy.Length);
            if (Fluffy[x] == false)
            {

                Fluffy[x] = true;
                Counter += 1;
                RightFluffy += 1;

                
            }
            else
            {
                Counter += 1;
            }
        }
       
         else
         {
            for (int y = 0; y < Fluffy.Length; y++)
            {
                Fluffy[y] = false;
            }
            // Seeds the average with the first pass when nothing has been recorded yet.
            if (TotalCounter == 0)
            {
                TotalCounter = Counter;
            }
            Value.Add(Counter);
            TotalCounter = 0;
            for (int y = 0; y < Value.Count; y++)
            {
                // The passes are summed, then divided once: passes of 5 and 5 give 10 / 2 = 5
                // rather than 2 + 2.
                TotalCounter += Value[y];

            }
            TotalCounter /= Value.Count;
             RightFluffy = 0;
            Counter = 0;
        }




    }
}
