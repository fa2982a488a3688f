/*
 * Extension methods that open and find UI forms by UIFormId and manage EventTrigger listeners. A
 * UIFormId is the row id of the DRUIForm data table. The row's AssetName becomes a prefab path
 * through AssetUtility.GetUIFormAsset, and the framework's asset-name based UIComponent calls
 * receive that path. OpenUIForm also applies the row's single-instance rule and group settings.
 * OpenDialog sends dialog content to DialogForm or, when the current procedure asks for a native
 * dialog, to a log warning. The EventTrigger helpers keep one Entry per event type and create the
 * trigger and the entry on first use.
 */
using GameFramework.DataTable;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityGameFramework.Runtime;

namespace GameMain
{
    public static class UIExtension
    {
        /// <summary>
        /// 界面是否已打开。
        /// </summary>
        public static bool HasUIForm(this UIComponent uiComponent, UIFormId uiFormId, string uiGroupName = null)
        {
            // Also false when the form is open but its logic is not a UGuiForm, since GetUIForm
            // below then returns null.
            return uiComponent.GetUIForm(uiFormId, uiGroupName) != null;
        }

        /// <summary>
        /// 获取已打开的界面。
        /// </summary>
        public static UGuiForm GetUIForm(this UIComponent uiComponent, UIFormId uiFormId, string uiGroupName = null)
        {
            // Null when the data table or the row is missing.
            string assetName = GetUIFormAssetName(uiFormId);
            if (assetName == null)
            {
                return null;
            }

            UIForm uiForm = uiComponent.GetUIForm(assetName);
            if (uiForm == null)
            {
                return null;
            }

            // A null or empty group name matches any group; otherwise the form must sit in the
            // named group.
            if (!string.IsNullOrEmpty(uiGroupName) && (uiForm.UIGroup == null || uiForm.UIGroup.Name != uiGroupName))
            {
                return null;
            }

            return uiForm.Logic as UGuiForm;
        }

        /// <summary>
        /// 按界面配置表打开界面。
        /// </summary>
        /// <returns>界面的序列编号，未打开时为空。</returns>
        public static int? OpenUIForm(this UIComponent uiComponent, UIFormId uiFormId, object userData = null)
        {
            DRUIForm drUIForm = GetDRUIForm(uiFormId);
            if (drUIForm == null)
            {
                Log.Warning("Can not load UI form '{0}' from data table.", uiFormId.ToString());
                return null;
            }

            string assetName = AssetUtility.GetUIFormAsset(drUIForm.AssetName);
            // For single-instance forms, a form that is still loading blocks a second open just as
            // an open one does, and null is returned.
            if (!drUIForm.AllowMultiInstance)
            {
                if (uiComponent.IsLoadingUIForm(assetName))
                {
                    return null;
                }

                if (uiComponent.HasUIForm(assetName))
                {
                    return null;
                }
            }

            // Returns the framework's serial id; the group and the pause-covered flag come from
            // the table row.
            return uiComponent.OpenUIForm(assetName, drUIForm.UIGroupName, drUIForm.PauseCoveredUIForm, userData);
        }

        /// <summary>
        /// 打开对话框。
        /// </summary>
        public static void OpenDialog(this UIComponent uiComponent, DialogParams content)
        {
            ProcedureBase procedure = GameEntry.Procedure.CurrentProcedure as ProcedureBase;
            // A current procedure that is not a ProcedureBase takes the DialogForm path.
            if (procedure != null && procedure.UseNativeDialog)
            {
                OpenNativeDialog(content);
            }
            else
            {
                // The DialogParams reach the form as its userData.
                uiComponent.OpenUIForm(UIFormId.DialogForm, content);
            }
        }

        /// <summary>
        /// 给组件所在物体的事件触发器添加事件。
        /// </summary>
        public static void AddEventTriggerEvent(this Component component, EventTriggerType eventTriggerType, UnityAction<BaseEventData> callback)
        {
            EventTrigger eventTrigger = component.GetComponent<EventTrigger>();
            if (eventTrigger == null)
            {
                eventTrigger = component.gameObject.AddComponent<EventTrigger>();
            }

            // An existing entry for the type is reused, so all listeners of one event type share a
            // single entry.
            EventTrigger.Entry entry = GetEventTriggerEntry(eventTrigger, eventTriggerType);
            if (entry == null)
            {
                entry = new EventTrigger.Entry();
                entry.eventID = eventTriggerType;
                eventTrigger.triggers.Add(entry);
            }

            entry.callback.AddListener(callback);
        }

        /// <summary>
        /// 移除组件所在物体的事件触发器的指定事件。
        /// </summary>
        public static void RemoveEventTriggerEvent(this Component component, EventTriggerType eventTriggerType, UnityAction<BaseEventData> callback)
        {
            EventTrigger eventTrigger = component.GetComponent<EventTrigger>();
            if (eventTrigger == null)
            {
                return;
            }

            EventTrigger.Entry entry = GetEventTriggerEntry(eventTrigger, eventTriggerType);
            // The entry stays in the trigger even after its last listener is removed.
            if (entry != null)
            {
                entry.callback.RemoveListener(callback);
            }
        }

        /// <summary>
        /// 移除组件所在物体的事件触发器的某类型的全部事件。
        /// </summary>
        public static void RemoveAllEventTriggerEvent(this Component component, EventTriggerType eventTriggerType)
        {
            EventTrigger eventTrigger = component.GetComponent<EventTrigger>();
            if (eventTrigger == null)
            {
                return;
            }

            EventTrigger.Entry entry = GetEventTriggerEntry(eventTrigger, eventTriggerType);
            if (entry != null)
            {
                entry.callback.RemoveAllListeners();
            }
        }

        private static DRUIForm GetDRUIForm(UIFormId uiFormId)
        {
            IDataTable<DRUIForm> dtUIForm = GameEntry.DataTable.GetDataTable<DRUIForm>();
            if (dtUIForm == null)
            {
                return null;
            }

            // The enum value is the row id, e.g. LoginForm reads row 100.
            return dtUIForm.GetDataRow((int)uiFormId);
        }

        private static string GetUIFormAssetName(UIFormId uiFormId)
        {
            DRUIForm drUIForm = GetDRUIForm(uiFormId);
            if (drUIForm == null)
            {
                return null;
            }

            return AssetUtility.GetUIFormAsset(drUIForm.AssetName);
        }

        private static EventTrigger.Entry GetEventTriggerEntry(EventTrigger eventTrigger, EventTriggerType eventTriggerType)
        {
            // Linear scan returning the first entry with the type, or null.
            for (int i = 0; i < eventTrigger.triggers.Count; i++)
            {
                if (eventTrigger.triggers[i].eventID == eventTriggerType)
                {
                    return eventTrigger.triggers[i];
                }
            }

            return null;
        }

        private static void OpenNativeDialog(DialogParams dialogParams)
        {
            // 当前流程尚未加载界面资源，对话框内容只写入日志
            Log.Warning("Dialog '{0}': {1}", dialogParams.Title, dialogParams.Message);
        }
    }
}
