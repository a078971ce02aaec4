using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Threading;

namespace Window_Main_Control
{
    /// <summary>
    /// ObservableCollection whose change events are raised on the thread that created it. Construct
    /// it on the UI thread so the captured context is the one bound views use.
    /// </summary>
    class AsyncObservableCollection<T> : ObservableCollection<T>
    {
        #region Private Variables
        /// <summary>
        /// Captured once, when the instance is created, before either constructor body runs.
        /// </summary>
        private System.Threading.SynchronizationContext _synchronizationContext = System.Threading.SynchronizationContext.Current;
        #endregion

        #region Constructor
        public AsyncObservableCollection()
            : base()
        {
        }

        public AsyncObservableCollection(IEnumerable<T> list)
            : base(list)
        {
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// 컬렉션 변경 이벤트 핸들러입니다.
        /// 호출된 쓰레드(UI 쓰레드)가 아닐경우 호출된 쓰레드에서 이벤트를 처리해주고 그렇지 않다면 직접 처리한다.
        /// </summary>
        /// <param name="e"> 컬렉션 변경 이벤트 정보 </param>
        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            // Post queues the event and returns at once. Handlers on the creator thread therefore
            // run after the modifying call has already finished.
            if (System.Threading.SynchronizationContext.Current == _synchronizationContext)
            {
                // Execute the CollectionChanged event on the current thread
                RaiseCollectionChanged(e);
            }
            else
            {
                // Raises the CollectionChanged event on the creator thread
                _synchronizationContext.Post(new SendOrPostCallback(RaiseCollectionChanged), e);
            }
        }

        /// <summary>
        /// ObservableCollection의 OnCollectionChanged를 호출합니다.
        /// </summary>
        /// <param name="param"> Post메서드를 사용위해 선언되었으며 내부구현 없이 컬렉션 변경 이벤트를 호출하기 위해 정의 </param>
        private void RaiseCollectionChanged(object param)
        {
            // Unwraps the object argument that SendOrPostCallback requires.
            base.OnCollectionChanged((NotifyCollectionChangedEventArgs)param);
        }

        /// <summary>
        /// 프로퍼티 변경 이벤트 핸들러입니다.
        /// 호출된 쓰레드(UI 쓰레드)가 아닐경우 호출된 쓰레드에서 이벤트를 처리해주고 그렇지 않다면 직접 처리한다.
        /// </summary>
        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (System.Threading.SynchronizationContext.Current == _synchronizationContext)
            {
                // Execute the PropertyChanged event on the current thread
                RaisePropertyChanged(e);
            }
            else
            {
                // Raises the PropertyChanged event on the creator thread
                _synchronizationContext.Post(new SendOrPostCallback(RaisePropertyChanged), e);
            }
        }

        /// <summary>
        /// ObservableCollection의 OnPropertyChanged를 호출합니다.
        /// </summary>
        /// <param name="param"> Post메서드를 사용위해 선언되었으며 내부구현 없이 프로퍼티 변경 이벤트를 호출하기 위해 정의 </param>
        private void RaisePropertyChanged(object param)
        {
            base.OnPropertyChanged((PropertyChangedEventArgs)param);
        }

        /// <summary>
        /// Runs the given change on the creator thread and waits for it to finish.
        /// </summary>
        private void RunOnCreatorThread(Action action)
        {
            if (System.Threading.SynchronizationContext.Current == _synchronizationContext)
            {
                action();
            }
            else
            {
                _synchronizationContext.Send(_ => action(), null);
            }
        }

        protected override void InsertItem(int index, T item)
        {
            RunOnCreatorThread(() => base.InsertItem(index, item));
        }

        protected override void RemoveItem(int index)
        {
            RunOnCreatorThread(() => base.RemoveItem(index));
        }

        protected override void SetItem(int index, T item)
        {
            RunOnCreatorThread(() => base.SetItem(index, item));
        }

        protected override void MoveItem(int oldIndex, int newIndex)
        {
            RunOnCreatorThread(() => base.MoveItem(oldIndex, newIndex));
        }

        protected override void ClearItems()
        {
            RunOnCreatorThread(() => base.ClearItems());
        }
        #endregion
    }

}
