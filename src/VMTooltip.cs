using System;
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;
using UnityEngine.EventSystems;

namespace IXRANEX
{
    /// <summary>
    /// Tooltip source attached to a UI object. On pointer enter it asks VMTooltipManager.Instance
    /// to show it. On exit it hides the panel only if it still owns the panel. Content comes from
    /// TooltipElements; when those yield nothing, it falls back to TooltipText or AlternativeText.
    /// </summary>
    public class VMTooltip : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        public string TooltipText = "";
        public string AdditionalLocalizedText = "";

        public string AlternativeText = "";

        public bool ForceAlternativeText = false;

        public bool ToLocalize = false;

        public bool ShowWithoutDelay = false;
                
        public bool AddExtraWidthForIcon = false;
        public float ExtraWidthForIcon = 0f;
        
        public Action OnBeforeShowAction;
        
        [Header("DisplayPosition")]
        public bool FixedRight = false;
        public bool FixedLeft = false;
        public bool FixedBottom = false;
        public bool FixedTop = false;
        
        public bool IgnoreMaxHeight;

        /// <summary>
        /// A component below 1 means no override. The manager reads x and y separately, and only
        /// when that component is at least 1.
        /// </summary>
        public Vector2 OverrideMaxSize = new Vector2(-1, -1f);
        
        /// <summary>
        /// Written by SetupTooltip. When it is nonzero, GetPrefferedWidth uses it instead of
        /// ExtraWidthForIcon.
        /// </summary>
        [HideInInspector] public float ExtraWidthForIconInternal = 0f;
        
        /// <summary>
        /// Kept per tooltip so the values can be pushed into the shared
        /// LocalizationManager.GlobalParams again before each localization. Another tooltip may
        /// have set the same name in the meantime.
        /// </summary>
        private Dictionary<string, string> Variables = new Dictionary<string, string>();
        
        public List<TooltipElement> TooltipElements = new List<TooltipElement>();

        /// <summary>
        /// Reused buffer. GetFinalTooltipElements clears and returns this same list, so a caller
        /// holding it across calls sees it change.
        /// </summary>
        private List<TooltipElement> FinalElements = new List<TooltipElement>();

        [HideInInspector] public RectTransform TooltipRoot => 
            VMTooltipManager.Instance.ContentVerticalLayoutGroup.GetComponent<RectTransform>();

        private bool TryResetInNextFrame = false;
        
        private bool Hovered = false;


        public void OnPointerEnter(PointerEventData pointerEventData)
        {
            // Set even while disabled, so a later TryUpdateIfActive or deferred reset sees the
            // real pointer state.
            Hovered = true;
            if (enabled)
            {
                // With touch simulation on, entering never shows the tooltip, but exiting can
                // still hide it.
                if (!VMTooltipManager.Instance.TouchSimulation)
                {
                    VMTooltipManager.Instance.ShowTooltip(this);
                }
            }
            
        }

        public void OnPointerExit(PointerEventData pointerEventData)
        {
            Hovered = false;
            // Hide only when this tooltip owns the panel. Otherwise leaving a stale object would
            // hide content shown for another tooltip.
            if (VMTooltipManager.Instance.CurrentVMTooltipHandle == this)
            {
                VMTooltipManager.Instance.TryHideTooltip();
            }
        }

        /// <summary>
        /// One row of a tooltip: text, an optional prefab instantiated under the text, and an
        /// optional value text drawn at the row's top-right. Text holds a term or plain text,
        /// depending on the owner's ToLocalize.
        /// </summary>
        public class TooltipElement
        {
            public string Text = "";
            public GameObject ObjectPrefab;
            public string AdditionalValueText = "";

            public TooltipElement()
            {
                
            }
            
            public TooltipElement(string newLocalizedText, GameObject newObjectPrefab = null)
            {
                Text = newLocalizedText;
                ObjectPrefab = newObjectPrefab;
            }

            public TooltipElement(GameObject newObjectPrefab)
            {
                this.ObjectPrefab = newObjectPrefab;
            }

            public void SetAdditionalValueText(string newLocalizedText)
            {
                AdditionalValueText = newLocalizedText;
            }

            public bool HasText()
            {
                return !String.IsNullOrEmpty(Text);
            }

            public bool HasObject()
            {
                return this.ObjectPrefab != null;
            }
        }

        /// <summary>
        /// Clears state so a re-enabled object does not carry over a hover or a pending reset from
        /// before it was disabled.
        /// </summary>
        private void OnDisable()
        {
            Hovered = false;
            TryResetInNextFrame = false;
        }

        private void OnDestroy()
        {
            Hovered = false;
        }

        void LateUpdate()
        {
            if (TryResetInNextFrame)
            {
                // Cleared before the check, so the deferred reset is tried at most once per
                // request, even when the conditions fail.
                TryResetInNextFrame = false;
                // Same conditions as TryUpdateIfActive, plus WasTooltipHandle. A panel that was
                // shown without a handle, or has since been hidden, is not reopened from here.
                if (gameObject != null && 
                    VMTooltipManager.Instance != null && 
                    VMTooltipManager.Instance.IsActiveAndVisible() &&
                    VMTooltipManager.Instance.WasTooltipHandle &&
                    VMTooltipManager.Instance.CurrentVMTooltipHandle == this && 
                    gameObject.activeInHierarchy && 
                    Hovered)
                {
                    ResetTooltip();
                }
            }
        }

        /// <summary>
        /// Sets and override Tooltip text with alernative text. If string is empty alternative text will not be used.
        /// </summary>
        /// <param name="overide">Overriding string</param>
        public void OverrideTooltipText(string overide)
        {
            AlternativeText = overide;
            
            // Only the exact empty string turns forcing off.
            ForceAlternativeText = (overide != string.Empty);
        }
        
        /// <summary>
        /// Returns text based on settings of tooltip right now
        /// </summary>
        /// <returns>string</returns>
        public string GetFinalTooltipText(bool ignoreFail = false)
        {
            // Priority is forced AlternativeText, then localized TooltipText, then raw
            // TooltipText. AdditionalLocalizedText follows after a blank line; for example
            // "Attack" and "Costs 2" give "Attack\n\nCosts 2".
            string returnText = TooltipText;

            if (ForceAlternativeText)
            {
                returnText = AlternativeText;
            }
            else if (ToLocalize && TooltipText.Length > 0)
            {
                returnText = GetLocalizadText(TooltipText);
            }
            
            if (AdditionalLocalizedText != null && AdditionalLocalizedText.Length > 0)
            {
                returnText = returnText +  "\n\n" + AdditionalLocalizedText;
            }

            // When the result is empty: with ToLocalize set, a visible marker with the term is
            // returned; with ignoreFail set, the empty string is returned; otherwise a placeholder
            // is returned.
            if (returnText != "")
            {
                return returnText;
            }

            if (ToLocalize)
            {
                return "Wrong Localization!!!! " + TooltipText;
            }
            
            if (ignoreFail)
            {
                return "";
            }
            
            return "Text not set !!!!";

        }
        
        /// <summary>
        /// Joins consecutive plain-text rows into one element, so they render in a single text
        /// instance; for example "A" then "B" becomes "A\nB". The merge happens only when neither
        /// row has an object or value text. It mutates the last element's Text in place.
        /// </summary>
        private bool TryMergeWithLastFinalElement(TooltipElement element)
        {
            if (element != null && FinalElements.Count > 0)
            {
                TooltipElement lastElement = FinalElements[FinalElements.Count - 1];

                if (!string.IsNullOrEmpty(element.Text) &&
                    !element.HasObject() &&
                    !lastElement.HasObject() &&
                    string.IsNullOrEmpty(element.AdditionalValueText) &&
                    string.IsNullOrEmpty(lastElement.AdditionalValueText))
                {
                    lastElement.Text = lastElement.Text + "\n" + element.Text;

                    return true;
                }
            }

            return false;
        }

        public List<TooltipElement> GetFinalTooltipElements(bool ignoreFail = false)
        {
            // Runs first, so the callback can still change elements, variables or flags before
            // they are read.
            OnBeforeShowAction?.Invoke();
            
            FinalElements.Clear();

            // Pushes this tooltip's variables back into the shared global params before any term
            // is translated.
            foreach (var variable in Variables)
            {
                LocalizationManager.GlobalParams.SetVariable(variable.Key, variable.Value);
            }

            // A forced alternative replaces every element. TooltipElements are ignored, but
            // AdditionalLocalizedText is still appended below.
            if (ForceAlternativeText)
            {
                TooltipElement overrideAlternateElement = new TooltipElement();
                overrideAlternateElement.Text = AlternativeText;
                FinalElements.Add(overrideAlternateElement);
            }
            else
            {
                foreach (TooltipElement element in TooltipElements)
                {
                    if (element != null)
                    {
                        // Localized results go into new copies, so TooltipElements keep their
                        // terms and are translated again on every show.
                        TooltipElement newElement = new TooltipElement();

                        if (!string.IsNullOrEmpty(element.Text))
                        {
                            if (ToLocalize)
                            {
                                if (element.Text.Length > 0)
                                {
                                    newElement.Text = GetLocalizadText(element.Text);
                                    // An empty translation becomes a visible marker that includes
                                    // the term, instead of the row silently disappearing.
                                    if (newElement.Text.Length <= 0)
                                    {
                                        newElement.Text = "Wrong Localization!!!! " + element.Text;
                                    }
                                }
                                else
                                {
                                    newElement.Text = "";
                                }
                            }
                            else
                            {
                                newElement.Text = element.Text;
                            }
                        }

                        if (!string.IsNullOrEmpty(element.AdditionalValueText))
                        {
                            if (ToLocalize)
                            {
                                if (element.AdditionalValueText.Length > 0)
                                {
                                    newElement.AdditionalValueText = GetLocalizadText(element.AdditionalValueText);
                                    if (newElement.AdditionalValueText.Length <= 0)
                                    {
                                        newElement.AdditionalValueText =
                                            "Wrong Localization!!!! " + element.AdditionalValueText;
                                    }
                                }
                                else
                                {
                                    newElement.AdditionalValueText = "";
                                }
                            }
                            else
                            {
                                newElement.AdditionalValueText = element.AdditionalValueText;
                            }
                        }                    

                        newElement.ObjectPrefab = element.ObjectPrefab;
                        
                        // Rows left with no text, no value text and no prefab are dropped. The
                        // prefab test uses Unity's null check.
                        if (!string.IsNullOrEmpty(newElement.Text) || !string.IsNullOrEmpty(newElement.AdditionalValueText) || newElement.ObjectPrefab)
                        {
                            if(!TryMergeWithLastFinalElement(newElement))
                                FinalElements.Add(newElement);
                        }

                    }
                }
            }


            string returnText = "";

            // No rows survived, so the single-text fields are used. The early return matters
            // because GetFinalTooltipText already appended AdditionalLocalizedText, so the block
            // below must not add it again.
            if (FinalElements.Count <= 0)
            {
                returnText = GetFinalTooltipText(true);
                if (returnText.Length > 0)
                {
                    TooltipElement notOverridenElement = new TooltipElement();
                    notOverridenElement.Text = returnText;
                    FinalElements.Add(notOverridenElement);
                    
                    return FinalElements;
                }
            }
            
            if (AdditionalLocalizedText != null && AdditionalLocalizedText.Length > 0)
            {
                TooltipElement additionalLocalizedText = new TooltipElement();
                // The leading "\n", plus the "\n" added on merge, leaves a blank line, the same as
                // GetFinalTooltipText; for example "A" becomes "A\n\nExtra".
                additionalLocalizedText.Text = "\n" + AdditionalLocalizedText;
                
                if(!TryMergeWithLastFinalElement(additionalLocalizedText))
                    FinalElements.Add(additionalLocalizedText);
            }
            
            if (FinalElements.Count > 0)
            {
                return FinalElements;
            }
            
            // With ignoreFail, an empty list is returned. Refresh always passes false, so the
            // panel gets the placeholder row.
            if (ignoreFail)
            {
                return FinalElements;
            }
            
            TooltipElement notWorkingTextElement = new TooltipElement();
            notWorkingTextElement.Text = "Text not set !!!!";
            FinalElements.Add(notWorkingTextElement);

            return FinalElements;
        }

        private string GetLocalizadText(string term)
        {
            // An empty term is returned unchanged without a lookup. A null translation becomes "",
            // which callers treat as a failed localization.
            if (term.Length > 0)
            {
                foreach (var variable in Variables)
                {
                    LocalizationManager.GlobalParams.SetVariable(variable.Key, variable.Value);
                }

                return LocalizationManager.GetTermTranslation(term, true, 0, true, true) ?? "";
            }

            return term;
        }

        /// <summary>
        /// Clears TooltipElements
        /// </summary>
        public void ClearTooltipElements()
        {
            TooltipElements.Clear();
        }

        /// <summary>
        /// Method for encapsulation of operations with tooltipElements, adds instance of TooltipElements from params
        /// </summary>
        /// <param name="element">TooltipElement</param>
        /// <returns>Returns new TooltipElement object to allow object changes, if needed.</returns>
        public TooltipElement AddTooltipElement(TooltipElement element)
        {
            // The given instance is never stored; a copy is added. Without value text, it goes
            // through the text overload, which adds nothing and returns null when both text and
            // prefab are empty. With value text, the copy is always added.
            if (string.IsNullOrEmpty(element.AdditionalValueText))
            {
                return AddTooltipElement(element.Text, element.ObjectPrefab);
            }

            TooltipElement newElement = new TooltipElement(element.Text, element.ObjectPrefab);
            newElement.SetAdditionalValueText(element.AdditionalValueText);
            TooltipElements.Add(newElement);
            return newElement;
        }

        /// <summary>
        /// Method for encapsulation of operations with tooltipElements, adds instance of TooltipElements only with text
        /// </summary>
        /// <param name="text">Empty string for object, not empty string for text</param>
        /// <returns>Returns new TooltipElement object to allow object changes, if needed.</returns>
        public TooltipElement AddTooltipElement(string text)
        {
            return AddTooltipElement(text, null, false);
        }
        public TooltipElement AddTooltipElement(string text, bool localizeNow)
        {
            return AddTooltipElement(text, null, localizeNow);
        }

        /// <summary>
        /// Method for encapsulation of operations with tooltipElements, adds instance of TooltipElements only with object
        /// </summary>
        /// <param name="newObject">GameObject that will be added to the tooltip. Can't have empty textm also can't be empty. </param>
        /// <returns>Returns new TooltipElement object to allow object changes, if needed.</returns>
        public TooltipElement AddTooltipElement(GameObject newObject)
        {
            return AddTooltipElement("", newObject);
        }
        
        /// <summary>
        /// Method for encapsulation of operations with tooltipElements, Adds instance of TooltipElements.
        /// </summary>
        /// <param name="text">If string is empty (and object is null too), element is not added into list.This is text of tooltip or term, based on bool ToLocalize.</param>
        /// <param name="newObject">Object that will be added to the tooltip. Can't have empty text, also can't be empty. If localized text is wrong, the tooltip also will not be added.</param>
        /// <param name="localizeNow">Instantly localizes text. GetLocalizedText() method only. Be sure that word will be exact same as localized word, else localization will not apply.</param>
        /// <returns></returns>
        public TooltipElement AddTooltipElement(string text, GameObject newObject = null, bool localizeNow = false)
        {
            string finalText = "";
            // The stored text is the translation. If ToLocalize is set, GetFinalTooltipElements
            // will treat that translation as a term and look it up again.
            if (localizeNow)
            {
                 if (text.Length > 0)
                 {
                     finalText = GetLocalizadText(text);
                 }
                 else
                 {
                     finalText = "";
                 }   
            }
            else
            {
                finalText = text;
            }

            // Returns null when nothing was added, so callers must check the result before
            // changing it.
            if (!string.IsNullOrEmpty(finalText) || newObject)
            {
                TooltipElement newElement = new TooltipElement(finalText, newObject);
                TooltipElements.Add(newElement);
                return newElement;
            }

            return null;
            
            
        }

        /// <summary>
        /// Sets ALL TooltipElements, so it will remove previous one
        /// </summary>
        /// <param name="elements">Elements that will be used</param>
        public void SetTooltipElements(params TooltipElement[] elements)
        {
            // Each entry is copied through AddTooltipElement, so empty entries are filtered in the
            // same way as single adds.
            TooltipElements.Clear();
            foreach (var element in elements)
            {
                AddTooltipElement(element);
            }
        }
        
        public void SetTooltipElements(List<VMTooltip.TooltipElement> elements)
        {
            TooltipElements.Clear();
            foreach (var element in elements)
            {
                AddTooltipElement(element);
            }
        }
        
        /// <summary>
        /// Encapsulation of word/setuping, sets TooltipText. Best use SetupTooltip() instead!
        /// 
        /// With localizeNow the text is localized instantly and ToLocalize Flag is turned off,
        /// else the term is kept and ToLocalize Flag is turned on.
        /// 
        /// </summary>
        /// <param name="text">Text that will be used</param>
        /// <param name="localizeNow">Instantly localizes text. GetLocalizedText() method only. Be sure that word will be exact same as localized word, else localization will not apply.</param>
        public void SetTooltipTerm(string text, bool localizeNow = false)
        {
            if (localizeNow)
            {
                if (text.Length > 0)
                {
                    TooltipText = GetLocalizadText(text);
                }
                else
                {
                    TooltipText = "";
                }
                
                ToLocalize = false;
            }
            else
            {
                TooltipText = text;
            
                ToLocalize = true;
            }

        }
        
        /// <summary>
        /// Encapsulation of word/setuping, sets TooltipText. Best use SetupTooltip() instead!
        /// 
        ///  ToLocalize Flag is always off because the text is already localized.
        /// 
        /// </summary>
        /// <param name="text">Text that will be used</param>
        public void SetLocalizadTooltipText(string text)
        {
            TooltipText = text;
            
            ToLocalize = false;
        }
        
        /// <summary>
        ///  Encapsulation of word/setuping, sets AdditionalLocalizedText. Best use SetupTooltip() instead!
        /// We don't need to turn ToLocalize flag off because we use separate Text for this.
        /// </summary>
        /// <param name="text">Text that will be used</param>
        public void SetAdditionalLocalizedTooltipText(string text)
        {
            AdditionalLocalizedText = text;
        }

        /// <summary>
        /// Complicated way how to update tooltip, but combines multiple setup directives.
        /// </summary>
        /// <param name="variableName">NAme of variable, inside preteitten by symbol  {0}</param>
        /// <param name="variableValue">Value, that will be displayed</param>
        /// <param name="locString">Localized tooltip term</param>
        /// <param name="noEmptyLines">Removes additional empty lines from localized string</param>
        /// <param name="extraWidth">Used to add extra width for icons</param>
        public void SetupTooltip(string variableName, string variableValue, string locString, bool noEmptyLines = false, float extraWidth = 0f)
        {
            string localizedText = "";
            
            // Variables are set before the lookup, so placeholders in the term resolve to these
            // values.
            if (variableName != "")
            {
                SetTooltipVariables(variableName, variableValue);
            }
            if (locString.Length > 0)
            {
                localizedText = GetLocalizadText(locString);
            }

            // Icon width precedence: an inspector ExtraWidthForIcon wins. Otherwise the argument
            // turns the icon width on. Otherwise a width left from an earlier call is cleared. The
            // first branch leaves AddExtraWidthForIcon as it is.
            if (ExtraWidthForIcon != 0)
            {
                ExtraWidthForIconInternal = ExtraWidthForIcon;
            }
            else if (extraWidth != 0)
            {
                AddExtraWidthForIcon = true;
                ExtraWidthForIconInternal = extraWidth;
            }
            else if (ExtraWidthForIconInternal != 0)
            {
                AddExtraWidthForIcon = false;
                ExtraWidthForIconInternal = 0;
            }

            // A single Replace pass, so longer runs shrink but do not all collapse; for example
            // "a\n\n\nb" becomes "a\n\nb".
            TooltipText = noEmptyLines ? localizedText.Replace("\n\n", "\n") : localizedText;
            
            // The stored text is already translated. ToLocalize is turned off so it is not looked
            // up again as a term.
            ToLocalize = false;
        }
        
        /// <summary>
        /// Complicated way how to update tooltip, but combines multiple setup directives.
        /// </summary>
        /// <param name="variableName">Name of variable, inside preteitten by symbol  {0}</param>
        /// <param name="variableValue">Value, that will be displayed</param>
        /// <param name="locString">Localized tooltip term</param>
        /// <param name="additionalTooltipString">Additional Localization appended to the end of tooltip with double line endign</param>
        public void SetupTooltip(string variableName, string variableValue, string locString, string additionalTooltipString)
        {
            if (variableName != "")
            {
                SetTooltipVariables(variableName, variableValue);
            }

            if (locString.Length > 0)
            {
                TooltipText = GetLocalizadText(locString);
                
            }
            else
            {
                TooltipText = "";
            }
            
            ToLocalize = false;
            // Stored as given; no localization is applied to this string here.
            AdditionalLocalizedText = additionalTooltipString;
        }
        

        /// <summary>
        /// Refreshes now if this tooltip owns the visible panel and is hovered. Otherwise it sets a
        /// flag that LateUpdate tries once on the next frame.
        /// </summary>
        public void TryUpdateIfActive()
        {
            if (VMTooltipManager.Instance.IsActiveAndVisible() &&
                VMTooltipManager.Instance.CurrentVMTooltipHandle == this &&
                gameObject.activeInHierarchy && Hovered)
            {
                ResetTooltip();
            }
            else
            {
                TryResetInNextFrame = true;
            }
        }

        /// <summary>
        /// Re-runs ShowTooltip, which rebuilds every row, restarts the fade-in with its delay and
        /// restarts auto-scroll.
        /// </summary>
        public void ResetTooltip()
        {
            VMTooltipManager.Instance.ShowTooltip(this);
        }

        /// <summary>
        /// Sets variables based on name, we don't need to put them in order.
        /// </summary>
        /// <param name="variables">PAIRS of 2. names + values | CAN BE EMPTY IF NAME OR VALUE IS EMPTY</param>
        public void SetTooltipVariables(params string[] variables)
        {
            // Arguments are read as name/value pairs. A value whose name is empty is skipped, and
            // a trailing name with no value is ignored. For example ("a","1","","x","b","2") sets
            // a=1 and b=2.
            string variableName = "";
            string variableValue = null;
            for (var i = 0; i < variables.Length; i++)
            {
                if (i % 2 == 0)
                {
                    variableName = variables[i];
                }
                else if(i % 2 != 0 && variableName != "")
                {
                    variableValue = variables[i];
                    if (Variables.ContainsKey(variableName))
                    {
                        Variables[variableName] = variableValue;
                    }
                    else
                    {
                        Variables.Add(variableName, variableValue);
                    }
                    LocalizationManager.GlobalParams.SetVariable(variableName, variableValue);
                }
            }
         }

        /// <summary>
        /// Updating and adding single variable to the tooltip
        /// </summary>
        /// <param name="varName">Name of variable or item</param>
        /// <param name="varVal">Value of variable or item</param>
        public void AddTooltipVariable(string varName, string varVal)
        {
            // Unlike SetTooltipVariables, there is no empty-name check here.
            if (Variables.ContainsKey(varName))
            {
                Variables[varName] = varVal;
            }
            else
            {
                Variables.Add(varName, varVal);
            }
            LocalizationManager.GlobalParams.SetVariable(varName, varVal);
        }
        
        /// <summary>
        /// Detects, if tooltip is default, means it will try center to parent, do not use other center to it.
        /// </summary>
        /// <returns>Bool</returns>
        public bool IsDisplayDefault()
        {
            // Default placement is all four Fixed flags off or all four on. Any mix counts as
            // custom placement.
            if ((!FixedTop && !FixedBottom && !FixedLeft && !FixedRight) || (FixedTop && FixedBottom && FixedLeft && FixedRight))// NOw, if its default, its safer to return true
            {
                return true;
            }

            return false;
        }
        
        /// <summary>
        /// Detects, if tooltip horizontal display is default, means it will try center to parent, only if isnt set to default.
        /// </summary>
        /// <returns>Bool</returns>
        public bool IsHorizontalDisplayDefault()
        {
            // True only when some top/bottom flag is set and neither left nor right is, so
            // horizontal placement follows the overflow rule.
            if (!FixedLeft && !FixedRight && !IsDisplayDefault())
            {
                return true;
            }

            return false;
        }
        
        /// <summary>
        /// Detects, if tooltip vertical display is default, means it will try center to parent, only if isnt set to default.
        /// </summary>
        /// <returns>Bool</returns>
        public bool IsVerticalDisplayDefault()
        {
            // True only when some left/right flag is set and neither top nor bottom is, so
            // vertical placement follows the overflow rule.
            if (!FixedBottom && !FixedTop && !IsDisplayDefault())
            {
                return true;
            }

            return false;
        }
        


    }
}
