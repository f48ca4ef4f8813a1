using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Represents a construction that repeats its contents while a logical expression is true.
/// </summary>
public class While : Construction
{
    /// <summary>
    /// Gets the type of the method.
    /// </summary>
    /// <value>The type of the method.</value>
    public override Method.MethodType Type { get { return Method.MethodType.Construction; } }
    /// <summary>
    /// The logical operator that determines whether to execute the methods in the true branch.
    /// </summary>
    private Method logical;
    /// <summary>
    /// Gets the logical method to be used in the construction.
    /// </summary>
    /// <value>The logical method.</value>
    public Method Logical { get { return logical; } }

    /// <summary>
    /// Holds current branch run index
    /// to know which next method to run
    /// </summary>
    private int branchIndex;
    /// <summary>
    /// True if the "stop" button was pressed
    /// </summary>
    private bool shouldStop;

    /// <summary>
    /// Contains all methods from true branch
    /// </summary>
    private List<Method> trueBranch = new List<Method>();
    /// <summary>
    /// Gets the true branch of the construction.
    /// </summary>
    /// <value>The true branch, a list of methods to execute if the logical method evaluates to true.</value>
    public List<Method> TrueBranch { get { return trueBranch; } }

    /// <summary>
    /// Initializes a new instance of the <see cref="While"/> class.
    /// </summary>
    public While()
    {

    }
    /// <summary>
    /// Holds result of check of logical statement
    /// Used in next step if brach needs to be run
    /// </summary>
    private bool checkValue;
    /// <summary>
    /// Gets the log count of the construction.
    /// </summary>
    /// <value>The log count, which is the maximum integer value.</value>
    public override int LogCount { get => int.MaxValue; }

    /// <summary>
    /// Gets the minimum number of methods required in the construction.
    /// </summary>
    /// <value>The minimum number of methods required in the construction, which is 2.</value>
    public override int MinMethods { get => 2; }
    /// <summary>
    /// Gets the maximum number of methods allowed in the construction.
    /// </summary>
    /// <value>The maximum number of methods allowed in the construction, which is 2.</value>
    public override int MaxMethods { get => 2; }
    /// <summary>
    /// Gets the runtime of the method.
    /// </summary>
    /// <value>The runtime of the method.</value>
    public override float MethodRunTime
    {
        // A run timer value, when set, takes priority over the stored run time.
        get
        {
            if (HasRunTimerValue) return RunTimer.Value;
            else return _methodRunTime;
        }
    }

    /// <summary>
    /// Gets the command associated with the construction.
    /// </summary>
    /// <value>The command associated with the construction or null if any of constituent methods are null.</value>
    public override string Command
    {
        get
        {
            // Empty or missing methods yield null, so no command is built for an unfinished
            // construction.
            if (methods == null || methods.Count == 0)
                return null;
            var commands = new List<string>();
            foreach (var method in methods)
            {
                // One unfinished inner method makes the whole construction command null.
                if (method.Command == null)
                    return null;
                else
                    commands.Add(method.Command);
            }
            // This fixed command is appended after the inner commands to close the loop body.
            commands.Add("d000000");
            return ConstructCommand(commands);
        }
    }
    /// <summary>
    /// Gets the type of the next method to execute after the construction ends.
    /// </summary>
    /// <value>The type of the next method to execute after the construction ends.</value>
    public override Method.MethodType NextMethodType
    {
        get
        {
            // A null methods list counts as empty, so the next expected block is a condition.
            var length = methods == null ? 0 : methods.Count;
            switch (length)
            {
                case 0:
                    return MethodType.Logic;
                case 1:
                    // With only one method, the next type follows from that method.
                    return methods[0].NextMethodType;
            }
            return MethodType.Any;
        }
    }

    /// <summary>
    /// Constructs a command string for executing the methods in the construction.
    /// </summary>
    /// <param name="commands">The list of commands to execute.</param>
    /// <returns>The constructed command string.</returns>
    public override string ConstructCommand(List<string> commands)
    {
        // The command starts with "c"; methods[0] is expected to be a Logical, and the cast result
        // is dereferenced without a null check.
        var finalCommand = "c";
        var log = methods[0] as Logical;
        // When inversed, the order of methods[1] and methods[2] is swapped, which needs at least
        // three methods in the list.
        if (log.Inversed && methods.Count > 2)
        {
            finalCommand += log.Command + ":";
            finalCommand += methods[2].Command + ":";
            finalCommand += methods[1].Command + ":";
            return finalCommand;
        }
        // The non-inversed form defers to the base layout, with the "c" prefix kept in front.
        return finalCommand + base.ConstructCommand(commands);
    }
    /// <summary>
    /// Adds a method to the construction.
    /// </summary>
    /// <param name="method">The method to add to the construction.</param>
    /// <returns>True if the method was successfully added, false otherwise.</returns>
    public override bool AddMethod(Method method)
    {
        // The first call only sets up placeholders and reports success without placing the given
        // method.
        if (CheckFirstInit()) return true;
        int index = 0;
        // Replacing the selected condition placeholder installs the new method as the condition.
        if (logical == CodeEditor.Instance.SelectedMethod)
        {
            logical = method;
            logical.InitAndGetMethodData(RemoveMethod);
            // A null add lets the new condition set up its own empty operand slots.
            logical.AddMethod(null);
            return true;
        }
        else if (logical is Logical && logical.AddMethod(method))
        {
            return true;
        }
        else if ((index = TrueBranch.IndexOf(CodeEditor.Instance.SelectedMethod)) != -1)
        {
            // The selected branch placeholder is replaced in place, and a new placeholder is
            // appended so the branch always ends with an empty slot.
            TrueBranch[index] = method;
            if (TrueBranch[index].IsContinued) TrueBranch[index].SetRunTimer();
            AddBranchEmpty();
            return true;
        }
        return false;
    }

    /// <summary>
    /// Checks if this is the first initialization of the construction.
    /// </summary>
    /// <returns>True if this is the first initialization of the construction, false otherwise.</returns>
    private bool CheckFirstInit()
    {
        // The branch gets its trailing placeholder before the condition is checked, so both exist
        // after the first call.
        if (TrueBranch.Count == 0) AddBranchEmpty();
        if (logical == null)
        {
            AddLogicalEmpty();
            return true;
        }
        return false;
    }
    /// <summary>
    /// Adds an empty placeholder at the end of the true branch of the construction.
    /// </summary>
    private void AddBranchEmpty()
    {
        TrueBranch.Add(CodeEditor.Instance.GetPlaceHolderInsideConstuction());
    }
    /// <summary>
    /// Adds an empty placeholder as the logical method of the construction.
    /// </summary>
    private void AddLogicalEmpty()
    {
        logical = CodeEditor.Instance.GetPlaceHolderConditionOperator();
    }
    /// <summary>
    /// Prepares the construction for execution.
    /// </summary>
    /// <returns>True if preparation is successful, false otherwise.</returns>
    public override bool PrepareForRun()
    {
        // A missing condition marks this construction as the error and stops the run from
        // starting.
        if (logical is EmptyMethod)
        {
            logical.SetErrorMetodForRun(this);
            return false;
        }
        else
        {
            // A failed condition check sets this construction as the error construction of the
            // code.
            if (!(logical as Logical).PrepareForRun())
            {
                CodeEditor.Instance.Code.ErrorConstruction = this;
                return false;
            }
            // The trailing placeholder is dropped so it is never run; RestoreEmpty adds it back.
            if (TrueBranch[TrueBranch.Count - 1] is EmptyMethod)
                TrueBranch.RemoveAt(TrueBranch.Count - 1);
        }
        return true;
    }

    /// <summary>
    /// Executes the "while" loop construction until the loop condition is false.
    /// </summary>
    /// <param name="state">The current state of the robot.</param>
    /// <param name="onStop">Callback function invoked when the "while" loop construction stops executing.</param>
    public override void Run(State state, System.Action<string> onStop)
    {
        // The stop flag is cleared so an earlier Break does not block this run.
        shouldStop = false;
        _state = state;
        var log = logical as Logical;
        // Old condition values are cleared before the first check.
        log.ClearValues();
        base.Run(state, null);

        // The condition is checked asynchronously; onStop is set right after, so it is ready
        // before the callback runs as long as Check does not answer at once.
        log.Check(OnConditionChecked);
        this.onStop = onStop;
    }
    /// <summary>
    /// Restores empty methods to the While construction after loading from code.
    /// </summary>
    public override void RestoreEmpty()
    {
        // A placeholder is added only when the branch does not already end with one, so repeated
        // calls do not pile up placeholders.
        if (TrueBranch.Count == 0 || !(TrueBranch[TrueBranch.Count - 1] is EmptyMethod))
            TrueBranch.Add(CodeEditor.Instance.GetPlaceHolderInsideConstuction());
    }
    /// <summary>
    /// Callback function invoked after the condition is evaluated.
    /// </summary>
    /// <param name="res">Result of the condition evaluation.</param>
    protected void OnConditionChecked(bool res)
    {
        checkValue = res;
        (logical as Logical).PrintCondition(Sprite, Label, checkValue);
        // The 0.3 second delay leaves the printed condition result on screen before the loop goes
        // on.
        Invoke("OnConditionCheckedRun", 0.3f);
    }
    /// <summary>
    /// Executes the methods inside the true branch of the construction.
    /// </summary>
    protected void OnConditionCheckedRun()
    {
        // Each pass of the loop restarts the branch from its first method.
        branchIndex = 0;
        if (checkValue)
            RunBranch();
        else
            onStop("");
    }
    /// <summary>
    /// Executes the methods in the true branch.
    /// </summary>
    /// <param name="text">Unused.</param>
    private void RunBranch(string text = null)
    {
        // After Break, pending callbacks from branch methods end here without running anything
        // more.
        if (shouldStop) return;
        // An empty body hands control to the code runner, so the loop is not re-checked with
        // nothing between checks.
        if (TrueBranch.Count == 0)
        {
            GetExistingData().CodeLineGui.ClearSelection();
            CodeEditor.Instance.Code.RunNextFromEmptyConstruction();
        }
        else if (branchIndex == TrueBranch.Count)
        {
            var log = logical as Logical;
            log.ClearValues();
            log.Check(OnConditionChecked);
        }
        else
        {
            // The index is advanced before the async run, and the completion callback comes back
            // here for the next method.
            TrueBranch[branchIndex++].GetExistingData().CodeLineGui.RunAsync(_state, () => RunBranch());
        }
    }
    /// <summary>
    /// Stops the While construction.
    /// </summary>
    public override void Break()
    {
        // The stop flag is set after the base break, so any later branch callback returns at once.
        base.Break();
        shouldStop = true;
    }
    /// <summary>
    /// Removes a given methoddata from the construction.
    /// </summary>
    /// <param name="data">The methoddata containing the method to be removed.</param>
    public void RemoveMethod(Binder data)
    {
        var md = data as Method.Data;
        md.DestroyMethod();
        // Removing the condition puts a placeholder in its place, so the condition slot is never
        // empty.
        if (logical.GetExistingData() == md)
        {
            AddLogicalEmpty();
        }
        int index;
        if ((index = TrueBranch.IndexOf(md.GetMethod)) != -1)
        {
            // If the branch already holds a placeholder, the removed slot is deleted; otherwise it
            // turns into the placeholder.
            if (TrueBranch.Find(method => method is EmptyMethod) == null)
                TrueBranch[index] = CodeEditor.Instance.GetPlaceHolderInsideConstuction();
            else
                TrueBranch.RemoveAt(index);
        }
        CodeEditor.Instance.OnUserUpdate();
    }
    /// <summary>
    /// Builds a save object holding the logical method and the methods of the true branch.
    /// The trailing empty placeholder of the true branch is restored afterwards.
    /// </summary>
    /// <returns>An instance of CodeSaveObject containing the command type, class name, method name, and the saved methods.</returns>
    public override CodeSaveObject GetSaveObject()
    {
        // The trailing placeholder is removed first so it is not saved; it is restored before
        // returning.
        PrepareForRun();
        var saveObject = new CodeSaveObject
        {
            commandType = nameof(While),
            className = Class.Id,
            methodName = Id,
            methods = new CodeSaveObject[2][]
        };
        // Slot 0 holds the condition and slot 1 holds the branch; the restore code reads the same
        // layout.
        saveObject.methods[0] = new CodeSaveObject[1];
        saveObject.methods[0][0] = Logical.GetSaveObject();
        saveObject.methods[1] = new CodeSaveObject[TrueBranch.Count];
        for (int i = 0; i < TrueBranch.Count; ++i)
        {
            // Branch entries store only class and method ids, with no nested methods.
            saveObject.methods[1][i] = new CodeSaveObject
            {
                commandType = "",
                className = TrueBranch[i].Class.id,
                methodName = TrueBranch[i].id,
                methods = null
            };
        }
        RestoreEmpty();
        return saveObject;
    }
    public override void RestoreFromSaveObject(CodeSaveObject saveObject)
    {
        // The condition is rebuilt from names, bound to RemoveMethod, and then given its own saved
        // operands.
        logical = CodeEditor.Instance.GetMethodFromNames(saveObject.methods[0][0].className, saveObject.methods[0][0].methodName);
        logical.InitAndGetMethodData(RemoveMethod);
        (logical as Logical).RestoreFromSaveObject(saveObject.methods[0][0]);
        for (int i = 0; i < saveObject.methods[1].Length; ++i)
        {
            TrueBranch.Add(CodeEditor.Instance.GetMethodFromNames(saveObject.methods[1][i].className, saveObject.methods[1][i].methodName));
        }
        // A placeholder is added back after loading because the save holds none.
        RestoreEmpty();
    }
    public override string GetLogInfo()
    {
        var logInfo = (logical as Logical).GetInfoForLog();
        // A repeat value is shown only when it is not NaN.
        var branch = string.Join(", ", TrueBranch.Select(method => method.Label + (float.IsNaN(method.RepeatValue)
                        ? ""
                        : " (" + method.RepeatValue + ") ")).ToList());
        return "Operator : " + logInfo + " \n TrueBranch : " + branch;
    }
}
