/*
 * Base for two-operand conditions. It creates two operand placeholders, and on Check it asks each
 * operand for its value through a callback. Values may arrive in either order, with NaN marking a
 * value not yet received; once both are present, Operate's result goes to the stored callback only
 * once. Subclasses supply only Operate, and saving keeps the operand ids.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;


public abstract class Logical : Construction
{
    /// <summary>
    /// NaN means the value has not been received yet; ClearValues resets both values before each
    /// check.
    /// </summary>
    protected float firstValue = float.NaN;
    protected float secondValue = float.NaN;

    protected System.Action<bool> onCheck;

    /// <summary>
    /// Localized words printed after the condition in the terminal.
    /// </summary>
    string FALSE => LanguageControl.languagecontrol.GetbyIndex("robots_label_26");
    string TRUE => LanguageControl.languagecontrol.GetbyIndex("robots_label_25");

    public abstract bool Operate(float op1, float op2);

    /// <summary>
    /// Command text comes only from conditions that have a CommandCondition operand; all others
    /// return null.
    /// </summary>
    public override string Command => isCommand  ?  base.Command : null;

    public bool Inversed => false;
    protected bool isCommand
    {
        get
        {
            // Fewer than two operands means the slots do not exist yet, so there is no command.
            if (methods.Count < 2)
                return false;

            var field1 = methods[0] as CommandCondition;
            var field2 = methods[1] as CommandCondition;

            return field1 != null || field2 != null;
        }
    }
     

    public override Method.MethodType Type => Method.MethodType.Logic;
    public override int MinMethods => 2;
    public override int MaxMethods => 2;

    public override Method.MethodType NextMethodType
    {
        get
        {
            // Until both operand slots exist, the editor is asked for a sensor block; after that
            // the base setting _nextMethodtype applies.
            if ((methods?.Count ?? 0) <= 1)
                return MethodType.Sensors;
            else
                return _nextMethodtype;
        }
    }

    public override bool AddMethod(Method method)
    {
        // The first call ignores its argument and creates both operand placeholders; IfElse calls
        // it with null for this purpose.
        if (methods.Count == 0)
        {
            methods.Add(CodeEditor.Instance.GetPlaceHolderConditionValue());
            methods.Add(CodeEditor.Instance.GetPlaceHolderConditionValue());
            return true;
        }
        
        int index;
        // Later calls replace whichever operand slot is selected in the editor and return false
        // when neither slot is selected.
        if ((index = methods.IndexOf(CodeEditor.Instance.SelectedMethod)) != -1) {
            methods[index] = method;
            return true;
        }

        return false;
    }

    public override bool PrepareForRun()
    {
        // Any operand that is still a placeholder is flagged for the user and makes preparation
        // fail.
        foreach (var methodData in methods)
        {
            if (methodData is EmptyMethod)
            {
                methodData.SetErrorMetodForRun(this);
                return false;
            }
        }
        return true;
    }

    public void Check(System.Action<bool> onConditionChecked)
    {
        onCheck = onConditionChecked;

        // Two CommandCondition operands are not read; both values are set to 1, so the result is
        // Operate(1, 1), e.g. false for Less.
        if (methods[0] is CommandCondition && methods[1] is CommandCondition)
        {
            OnGetFirstValue(1);
            OnGetSecondValue(1);
        }
        else
        {
            // Otherwise both operands are cast to IValueHolder and may return their values at once
            // or later.
            var holder1 = methods[0] as IValueHolder;
            var holder2 = methods[1] as IValueHolder;

            holder1.RetrieveValue(OnGetFirstValue);
            holder2.RetrieveValue(OnGetSecondValue);    
        }
    }

    void OnGetSecondValue(float val)
    {
        secondValue = val;
        // Waits until the first value has also arrived, because whichever handler runs second
        // completes the check.
        if (float.IsNaN(firstValue))
            return;

        Check();
    }

    void Check()
    {
        // onCheck is cleared after use, so a late or repeated value cannot report a second result.
        if (onCheck == null)
            return;

        onCheck(Operate(firstValue, secondValue));
        onCheck = null;
    }

    void OnGetFirstValue(float val)
    {
        firstValue = val;
        if (float.IsNaN(secondValue))
            return;

        Check();
    }

    /// <summary>
    /// Must run before Check; otherwise the first new callback would find the previous check's
    /// value as its partner and report at once.
    /// </summary>
    public void ClearValues()
    {
        firstValue = float.NaN;
        secondValue = float.NaN;
    }

    public void RemoveMethod(Binder data)
    {
        // Destroys the removed operand's data and puts a placeholder in its slot, so the condition
        // keeps two operands.
        Method.Data metodData = (Method.Data)data;
        metodData.DestroyMethod();

        int index;
        if ((index = methods.IndexOf(metodData.GetMethod)) != -1)
            methods[index] = CodeEditor.Instance.GetPlaceHolderConditionValue();

        CodeEditor.Instance.OnUserUpdate();
    }

    public void PrintCondition(Sprite sprite, string header, bool checkValue)
    {

        // Prints both values around FullLabel with the localized TRUE or FALSE word, e.g. values 3
        // and 5 give "3  label  5 (word)".
        Terminal.Instance.Print(sprite, header, string.Format("{0}  {1}  {2} ({3})", firstValue, FullLabel, secondValue, checkValue ? TRUE : FALSE));
        
    }

    public override CodeSaveObject GetSaveObject()
    {

        CodeSaveObject saveObject = new CodeSaveObject
        {
            commandType = "Logical",
            className = Class.Id,
            methodName = Id,
            methods = new CodeSaveObject[1][]
        };
        // Sized for the two operand slots; each entry keeps only class and method ids.
        saveObject.methods[0] = new CodeSaveObject[2];
        for (int i = 0; i < methods.Count; i++)
        {
            saveObject.methods[0][i] = new CodeSaveObject()
            {
                commandType = "",
                className = methods[i].Class.id,
                methodName = methods[i].id,
                methods = null
            };
        }
        return saveObject;
    }

    public override void RestoreFromSaveObject(CodeSaveObject saveObject)
    {
        // Operands are appended in saved order, so the first saved operand becomes the first one
        // appended.
        for (int i = 0; i < saveObject.methods[0].Length; i++)
        {
            methods.Add(CodeEditor.Instance.GetMethodFromNames(saveObject.methods[0][i].className,
                saveObject.methods[0][i].methodName));
        }
    }

    public string GetInfoForLog()
    {
        // Each operand label is paired with its last value, e.g. "Sensor(12) label Number(5)".
        return $"{methods[0].Label}({firstValue}) {FullLabel} {methods[1].Label}({secondValue})";
    }
}
