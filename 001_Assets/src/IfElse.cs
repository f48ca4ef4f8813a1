/*
 * Branching construction for the block editor with one condition slot and two method lists, true
 * and false, each ending in a placeholder the user fills next. AddMethod sends an inserted method
 * to whichever slot is selected in CodeEditor. PrepareForRun checks the condition and trims the
 * trailing placeholders. Run asks the condition for its result asynchronously, waits 0.3 s, then
 * runs the chosen list's methods one after another through their RunAsync callbacks before calling
 * onStop. Saving keeps the condition's full save object but only ids for the branch methods.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

public class IfElse : Construction
{
    /// <summary>
    /// checkValue carries the condition result from OnConditionChecked to the delayed
    /// OnConditionCheckedRun; branchIndex is the position of the next method to run in the chosen
    /// list.
    /// </summary>
    bool checkValue;
    List<Method> trueBranch = new List<Method>();
    List<Method> falseBranch = new List<Method>();
    Method logical;
    int branchIndex;

    /// <summary>
    /// Set by Break so that pending RunBranch callbacks return without starting more methods; each
    /// Run clears it.
    /// </summary>
    bool shouldStop;

    public override Method.MethodType Type => Method.MethodType.Construction;
    public Method Logical => logical;
    public List<Method> TrueBranch => trueBranch;
    public List<Method> FalseBranch => falseBranch;

    public override int MinMethods => 3;
    public override int MaxMethods => 3;
    public override int LogCount => int.MaxValue;

    public override float MethodRunTime
    {
        get
        {
            // A RunTimer attached to the block takes precedence over the serialized default run
            // time.
            if (HasRunTimerValue)
                return RunTimer.Value;
            else
                return _methodRunTime;
        }
    }

    public override Method.MethodType NextMethodType
    {
        get
        {
            // With no methods the editor is asked for a condition first; with one, that method's
            // own wish is used; after that any type fits.
            int count = methods?.Count ?? 0;
            if (count == 0)
                return MethodType.Logic;
            else if(count == 1)
                return methods[0].NextMethodType;
            else
                return MethodType.Any;
        }
    }

    public override string ConstructCommand(List<string> commands)
    {
        // The "c" prefix starts the text, and methods[0] is treated as the Logical condition.
        string command = "c";

        var logic = methods[0] as Logical;

        // When the condition reports Inversed, its command is followed by methods[2] and then
        // methods[1], each ended with ":".
        if(logic.Inversed)
        {
            command += logic.Command + ":";
            command += methods[2].Command + ":";
            command += methods[1].Command + ":";
            return command;
        }

        return command + base.ConstructCommand(commands);
    }

    public override bool AddMethod(Method method)
    {
        // The first call only creates placeholders; if it had to create the condition placeholder,
        // the passed method is not inserted and true is still returned.
        if (CheckFirstInit())
            return true;

        // Selected condition slot: the new method replaces it and gets RemoveMethod as its removal
        // callback, and AddMethod(null) makes it create its two operand placeholders.
        if (logical == CodeEditor.Instance.SelectedMethod)
        {
            logical = method;
            logical.InitAndGetMethodData(RemoveMethod);
            logical.AddMethod(null);

            return true;
        }

        // Otherwise the condition may place the method into one of its own selected operand slots.
        if (logical is Logical && logical.AddMethod(method))
            return true;

        int index;
        // A selected placeholder in a list is replaced in place, a continued method gets a run
        // timer, and a fresh placeholder is appended so the list keeps an empty slot to fill next.
        if ((index = trueBranch.IndexOf(CodeEditor.Instance.SelectedMethod)) != -1)
        {
            trueBranch[index] = method;
            if (trueBranch[index].IsContinued)
                trueBranch[index].SetRunTimer();

            AddTrueEmpty();
            return true;
        }

        if((index = falseBranch.IndexOf(CodeEditor.Instance.SelectedMethod)) != -1)
        {
            falseBranch[index] = method;
            if (falseBranch[index].IsContinued)
                falseBranch[index].SetRunTimer();

            AddFalseEmpty();
            return true;
        }


        // False reports that no slot of this construction was selected, so the method was not
        // placed here.
        return false;
    }

    /// <summary>
    /// Creates the missing list placeholders and, when the condition is null, its placeholder;
    /// returns true only when that condition placeholder was just created.
    /// </summary>
    bool CheckFirstInit()
    {
        if (trueBranch.Count == 0)
            AddTrueEmpty();

        if (falseBranch.Count == 0)
            AddFalseEmpty();

        if (logical == null)
        {
            AddLogicalEmpty();
            return true;
        }

        return false;
    }

    void AddLogicalEmpty()
    {
        logical = CodeEditor.Instance.GetPlaceHolderConditionOperator();
    }

    void AddTrueEmpty()
    {
        trueBranch.Add(CodeEditor.Instance.GetPlaceHolderInsideConstuction());
    }

    void AddFalseEmpty()
    {
        falseBranch.Add(CodeEditor.Instance.GetPlaceHolderInsideConstuction());
    }

    /// <summary>
    /// Fails and marks the block when the condition is still a placeholder or its operands are
    /// incomplete. On success it drops each list's trailing placeholder so only real methods run,
    /// e.g. [Move, Empty] becomes [Move] and [Empty] becomes []. Reading the last item needs each
    /// list to hold at least one entry.
    /// </summary>
    public override bool PrepareForRun()
    {
        if (logical is EmptyMethod)
        {
            logical.SetErrorMetodForRun(this);
            return false;
        }
        if (!(logical as Logical).PrepareForRun())
        {
            CodeEditor.Instance.Code.ErrorConstruction = this;
            return false;
        }
        if (TrueBranch[TrueBranch.Count - 1] is EmptyMethod)
            TrueBranch.RemoveAt(TrueBranch.Count - 1);
        if (FalseBranch[FalseBranch.Count - 1] is EmptyMethod)
            FalseBranch.RemoveAt(FalseBranch.Count - 1);
        return true;
    }

    public override void Run(State state, System.Action<string> onStop)
    {
        // The stop flag is reset and the state kept for the branch methods, which start later from
        // callbacks.
        shouldStop = false;
        _state = state;

        var logicMethod = (logical as Logical);
        // Old operand values must be cleared, because Logical reports as soon as both values are
        // non-NaN.
        logicMethod.ClearValues();
        // The base run gets no onStop, because this block finishes only when its branch ends.
        base.Run(state, null);
        logicMethod.Check(OnConditionChecked);

        // onStop is assigned after Check, yet the branch methods still see it because
        // OnConditionChecked starts them only after a 0.3 s Invoke delay.
        this.onStop = onStop;
    }

    protected void OnConditionChecked(bool res)
    {
        checkValue = res;
        (logical as Logical).PrintCondition(Sprite, Label, checkValue);
        // Invoke by name schedules OnConditionCheckedRun 0.3 s later on this component.
        Invoke("OnConditionCheckedRun", 0.3f);
    }

    protected void OnConditionCheckedRun()
    {
        // Each run starts at the first method of whichever list the result picked.
        branchIndex = 0;
        if (checkValue)
            RunBranch(trueBranch);
        else
            RunBranch(falseBranch);
    }

    void RunBranch(List<Method> branchMethodsList, string text = null)
    {
        // After Break, the callback from the method still running ends the chain here.
        if(shouldStop)
            return;

        // An empty list, such as one whose only placeholder PrepareForRun removed, clears the
        // highlight and passes control straight to the code's next step without calling onStop.
        if (branchMethodsList.Count == 0)
        {
            GetExistingData().CodeLineGui.ClearSelection();
            CodeEditor.Instance.Code.RunNextFromEmptyConstruction();
        }
        else if(branchIndex == branchMethodsList.Count - 1)
        {
            // When the last method completes, the whole block finishes by calling onStop with
            // null.
            branchMethodsList[branchIndex].GetExistingData().CodeLineGui.RunAsync(_state, () => onStop.Invoke(null));
        }
        else
        {
            // Method k runs, and its callback re-enters with branchIndex k+1; for [A, B, C] the
            // order is A, B, then C, whose callback calls onStop.
            branchMethodsList[branchIndex++].GetExistingData().CodeLineGui.RunAsync(_state, () => RunBranch(branchMethodsList));
        }

    }

    public override void Break()
    {
        base.Break();
        shouldStop = true;
    }

    /// <summary>
    /// Removal callback given to the condition through InitAndGetMethodData. It destroys the
    /// method's data, puts a placeholder back if the condition itself was removed, and repairs the
    /// list that held the method.
    /// </summary>
    public void RemoveMethod(Binder data)
    {
        Method.Data metodData = (Method.Data)data;
        metodData.DestroyMethod();

        if (ReferenceEquals(logical.GetExistingData(), metodData))
            AddLogicalEmpty();

        int index;
        if ((index = TrueBranch.IndexOf(metodData.GetMethod)) != -1)
        {
            // If the list holds no placeholder, the removed entry becomes one so the list keeps a
            // slot to fill; otherwise it is deleted, e.g. [A, B, Empty] minus A gives [B, Empty].
            if (TrueBranch.Find(method => method is EmptyMethod) == null)
                TrueBranch[index] = CodeEditor.Instance.GetPlaceHolderInsideConstuction();
            else
                TrueBranch.RemoveAt(index);
        }
        else if ((index = FalseBranch.IndexOf(metodData.GetMethod)) != -1)
        {
            if (FalseBranch.Find(method => method is EmptyMethod) == null)
                FalseBranch[index] = CodeEditor.Instance.GetPlaceHolderInsideConstuction();
            else
                FalseBranch.RemoveAt(index);
        }

        // The editor is told about the changed code after every removal.
        CodeEditor.Instance.OnUserUpdate();
    }

    public override CodeSaveObject GetSaveObject()
    {
        // PrepareForRun strips the trailing placeholders so they are not saved, and RestoreEmpty
        // puts them back at the end; if PrepareForRun fails early, the placeholders stay and are
        // saved as well.
        PrepareForRun();
        CodeSaveObject saveObject = new CodeSaveObject
        {
            commandType = "IfElse",
            className = Class.Id,
            methodName = Id,
            methods = new CodeSaveObject[3][]
        };


        // Slot 0 holds the condition's full save object, including its operands.
        saveObject.methods[0] = new CodeSaveObject[1];
        saveObject.methods[0][0] = Logical.GetSaveObject();

        // Branch entries keep only class and method ids with an empty command type;
        // RestoreFromSaveObject looks them up by these names.
        saveObject.methods[1] = new CodeSaveObject[TrueBranch.Count];
        for (int i = 0; i < TrueBranch.Count; i++)
        {
            saveObject.methods[1][i] = new CodeSaveObject
            {
                commandType = "",
                className = TrueBranch[i].Class.id,
                methodName = TrueBranch[i].id,
                methods = null
            };
        }


        saveObject.methods[2] = new CodeSaveObject[FalseBranch.Count];
        for (int i = 0; i < FalseBranch.Count; i++)
        {
            saveObject.methods[2][i] = new CodeSaveObject
            {
                commandType = "",
                className = FalseBranch[i].Class.id,
                methodName = FalseBranch[i].id,
                methods = null
            };
        }

        RestoreEmpty();
        return saveObject;
    }

    public override void RestoreFromSaveObject(CodeSaveObject saveObject)
    {
        // The condition is looked up by name, given RemoveMethod as its removal callback, and then
        // restores its own operands from the nested save object.
        logical =
            CodeEditor.Instance.GetMethodFromNames(saveObject.methods[0][0].className, saveObject.methods[0][0].methodName);
        logical.InitAndGetMethodData(RemoveMethod);
        (logical as Logical).RestoreFromSaveObject(saveObject.methods[0][0]);
        
        // Branch methods are appended to the current lists in saved order.
        for (int i = 0; i < saveObject.methods[1].Length; i++)
        {
            TrueBranch.Add(CodeEditor.Instance.GetMethodFromNames(saveObject.methods[1][i].className,
                saveObject.methods[1][i].methodName));
        }        
        
        for (int i = 0; i < saveObject.methods[2].Length; i++)
        {
            FalseBranch.Add(CodeEditor.Instance.GetMethodFromNames(saveObject.methods[2][i].className,
                saveObject.methods[2][i].methodName));
        }

        // Each list gets back a trailing placeholder for further editing.
        RestoreEmpty();
    }

    public override string GetLogInfo()
    {
        string logicalData = (logical as Logical).GetInfoForLog();
        // Each label is followed by its repeat value in parentheses unless that value is NaN, e.g.
        // "Move (3) " or "Turn".
        string trueBranch = string.Join(", ", this.trueBranch.Select(method => method.Label + (float.IsNaN(method.RepeatValue) ? "" : " (" + method.RepeatValue + ") ")).ToList());
        string falseBranch = string.Join(", ", this.falseBranch.Select(method => method.Label + (float.IsNaN(method.RepeatValue) ? "" : " (" + method.RepeatValue + ") ")).ToList());

        return "Operator : " + logicalData + " \n TrueBranch : " + trueBranch + " \n FalseBranch : " + falseBranch;
    }

    /// <summary>
    /// A placeholder is appended only to a list that is empty or ends in a real method, so a second
    /// call adds nothing.
    /// </summary>
    public override void RestoreEmpty()
    {
        if (TrueBranch.Count == 0 || !(TrueBranch[TrueBranch.Count - 1] is EmptyMethod))
            TrueBranch.Add(CodeEditor.Instance.GetPlaceHolderInsideConstuction());

        if (FalseBranch.Count == 0 || !(FalseBranch[FalseBranch.Count - 1] is EmptyMethod))
            FalseBranch.Add(CodeEditor.Instance.GetPlaceHolderInsideConstuction());
    }

   
}
