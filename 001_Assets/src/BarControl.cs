/*
 * Drives a bar Animator through the float parameter named by variableName, and Awake publishes
 * this instance as the static barContorl. setValue lets the animator blend towards the value,
 * while setValueInstant also jumps straight to a state.
 */
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class BarControl : MonoBehaviour
{
    private readonly string[] postitions = 
        {"Bar empty","Bar 1","Bar 2","Bar 3","Bar 4","Bar 5","Bar 6","Bar full","Bar blue to red"};

    public static BarControl barContorl;

    public string variableName;

    private Animator animator;

  public void setValue(float value)
  {
        animator.SetFloat(variableName,value);
  }

  public void setValueInstant(float value)
  {
      animator.SetFloat(variableName,value);
      // The value is rounded to pick the state, so 2.6 plays "Bar 3"; values must round to 0
      // through 8.
      animator.Play(postitions[Mathf.RoundToInt(value)]);
  }

  public void Reset()
    {
     if (animator.GetFloat(variableName) != 0)
     {
         animator.SetFloat(variableName, 0);
     }
  
     animator.Play("Bar empty");
    }

  void Awake ()
  {
      barContorl = this;
      animator = GetComponent<Animator>();
    }  

}
