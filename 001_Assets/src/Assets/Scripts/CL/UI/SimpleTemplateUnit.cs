/*
 * Adds a block from a template when clicked, going through AddBlockByButtonCommand. The command
 * receives an async factory that instantiates the widget prefab under the blocks root and then
 * sets it up.
 */
using System;
using UnityEngine;
using CL.UI;
using Debug = UnityEngine.Debug;

namespace Assets.Scripts.CL.UI
{
    public class SimpleTemplateUnit : TemplateUnitGUI
    {
        [SerializeField] protected Block widgetPrefab;
        
        public override void OnClick()
        {
            AddBlockByButtonCommand.Execute(async () =>
            {
                try
                {
                    var block = Instantiate(widgetPrefab, CanvasCL.Instance.GetBlocksRoot());
                    // Plain templates are created from the label alone, while custom ones await
                    // configuration with their stored block data, passing the current study ID or
                    // -1 when no study is available.
                    if (!data.IsCustom)
                    {
                        CanvasCL.Instance.CreateBlockByButton(block, data.Label);
                    }
                    else
                    {
                        await CanvasCL.Instance.CreateAndConfigureBlock(block, data.CustomBlockData, data.Label,
                            CanvasCL.Instance.IsStudyAvailable ? CanvasCL.Instance.CurrentStudyID : -1);
                    }

                    return block;
                }
                catch (Exception e)
                {
                    // Logged here and rethrown so the command still sees the failure.
                    Debug.LogError(e);
                    throw;
                }
            });
        }
    }
}
