/*
 * Base class for bindable models. SetProperty stores the new value and raises PropertyChanged,
 * named after the calling property, only when the value actually changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Solredex.CC.MainModel
{
    /// <summary> 界面所显示属性的变更通知
    /// 
    /// </summary>
    [Serializable]
    public abstract class NotifyModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Marked NonSerialized so that subscribers are not serialized along with the model.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected void SetProperty<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            // Equal values return early: setting AvatarFlicker to true twice raises the event only
            // once.
            if (EqualityComparer<T>.Default.Equals(field, value))
                return;

            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
