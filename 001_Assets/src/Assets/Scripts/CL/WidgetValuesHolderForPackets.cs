/*
 * Holds a sliding window of at most MAX_PACKET_COUNT packets for a widget and passes every
 * incoming packet to a packet saver. firstEntryTime and lastEntryTime mark the whole measurement's
 * range, so the window can tell whether older or newer packets still exist in storage.
 * displayingPacketIndex points at the shown packet. When scrolling or a time lookup moves it
 * within PACKETS_LEFT_FOR_LOADING of either edge, an asynchronous DataRepository request fetches
 * neighbouring packets; its callback splices them in, trims back to the limit and shifts the
 * index. LoadPacketsFromStorage seeds the window for a stored measurement around a given time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.CL;
using Assets.Scripts.CL.Database;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Assets.Scripts.CL
{
    public class WidgetValuesHolderForPackets : WidgetValuesHolderReal
    {
        private const int MAX_PACKET_COUNT = 50;
        private const int PACKETS_LEFT_FOR_LOADING = 15;

        private List<SensorTimedPacket> packets = new List<SensorTimedPacket>();
        private ValueSaverPacket saver;
        /// <summary>
        /// Index into packets, so every insertion or removal at the front of the list must shift
        /// it.
        /// </summary>
        private int displayingPacketIndex = 0;
        /// <summary>
        /// Used instead of MeasurementMetadata and the current session when scrolling a stored
        /// measurement loaded through LoadPacketsFromStorage.
        /// </summary>
        private string loadedSessionID;
        private string loadedMeasurementID;

        public WidgetValuesHolderForPackets(SensorDataForWidget sensorData, int measurementIndex, long measurementStartTime, MeasurementInWindowInfo measurementInWindow)
            : base(sensorData, measurementIndex, measurementStartTime, measurementInWindow)
        {
            Debug.Log("Created packets holder");
            saver = new ValueSaverPacket(this);
        }

        protected override ValueSaver Saver => saver;
        protected override int EntriesCountSaveThreshold => MAX_PACKET_COUNT;

        public override (bool, SensorTimedPacket) TryGetPacketByTime(
            long absTime, 
            long relTime, 
            bool useAbsTime,
            bool saveIndex, 
            bool isLive)
        {
            // Relative times become absolute by adding MeasurementStartTime, since packet times
            // are absolute.
            var targetTime = useAbsTime ? absTime : relTime + MeasurementStartTime;

            if (isLive && !IsStopped)
            {
                //Поправка, чтобы выглядело живым
                targetTime -= 300;
            }

            // With no packet at or before the target time there is nothing to show.
            if (packets.Count == 0 || packets[0].Time > targetTime)
            {
                return (false, null);
            }

            // Picks the last packet whose time is not after the target, assuming packets are in
            // time order. Example: times 100, 200, 300 and target 250 give index 1.
            var suitablePacketIndex = 0;
            for (var i = 1; i < packets.Count; i++)
            {
                if (packets[i].Time > targetTime)
                {
                    break;
                }

                suitablePacketIndex = i;
            }

            // Only when saveIndex is set does the lookup move the displayed packet and possibly
            // start a load.
            if (saveIndex)
            {
                SetDisplayingPacketIndexAndTryLoad(suitablePacketIndex);
            }

            return (true, packets[suitablePacketIndex]);
        }

        private void SetDisplayingPacketIndexAndTryLoad(int newIndex)
        {
            if (newIndex < displayingPacketIndex)
            {
                displayingPacketIndex = newIndex;
                // Older packets are loaded only if the window does not already start at the
                // measurement's first entry and the index has dropped below 15, e.g. from 15 to
                // 14.
                if (packets[0].Time != firstEntryTime && displayingPacketIndex < PACKETS_LEFT_FOR_LOADING)
                {
                    LoadPacketsFromStorageOnScrolling(false);
                }
            }
            else if (newIndex > displayingPacketIndex)
            {
                displayingPacketIndex = newIndex;
                // Newer packets are loaded once the index passes 35 (50 − 15) and the window does
                // not already end at the measurement's last entry.
                if (packets[^1].Time != lastEntryTime && displayingPacketIndex > MAX_PACKET_COUNT - PACKETS_LEFT_FOR_LOADING)
                {
                    //Не меняем displayingPacketIndex, так как сейчас всё равно второй пак будет загружен в любом случае
                    LoadPacketsFromStorageOnScrolling(true);
                }
            }
            //else equals - do nothing
        }

        public override void TryAddPacketsPool(SensorTimedPacketPool newPackets)
        {
            // A negative firstEntryTime means unset, so only the first pool fixes the start, while
            // lastEntryTime follows every pool.
            if (firstEntryTime < 0)
            {
                firstEntryTime = newPackets.Packets[0].Time;
            }

            lastEntryTime = newPackets.Packets[^1].Time;

            for (var i = 0; i < newPackets.Packets.Count; i++)
            {
                packets.Add(newPackets.Packets[i]);
                saver.EnqueuePacket(newPackets.Packets[i]);
            }

            // Trims before counting, so the in-memory list stays within the limit even though the
            // saver received every packet.
            TryTrimListForWidget();
            CountValuesAndFlushIfNeeded(newPackets.Packets.Count);
        }

        private void TryTrimListForWidget()
        {
            var numToRemove = packets.Count - MAX_PACKET_COUNT;
            if (numToRemove > 0)
            {
                // Drops the oldest packets; e.g. 53 packets lose the first 3.
                packets.RemoveRange(0, numToRemove);
            }
        }

        protected override void OnMeasurementStopped()
        {
            base.OnMeasurementStopped();
            // After a stop the newest packet becomes the displayed one.
            displayingPacketIndex = packets.Count - 1;
        }

        public override (bool, long) TryScroll(int offsetInEntries)
        {
            // Only the sign of the offset is used: any negative value moves one packet back, zero
            // or positive one packet forward.
            return offsetInEntries < 0 ? TryScrollToPast() : TryScrollToFuture();
        }

        private (bool successful, long newMeasuredTimeToFocus) TryScrollToPast()
        {
            if (displayingPacketIndex > 0)
            {
                // The index changes synchronously before any load completes, so the returned time
                // is that of the newly shown packet.
                SetDisplayingPacketIndexAndTryLoad(displayingPacketIndex - 1);
                return (true, packets[displayingPacketIndex].Time);
            }

            // At index 0 with the window already starting at the measurement's first entry, there
            // is nothing older to show.
            if (packets[0].Time == firstEntryTime)
            {
                Debug.Log("Достигли нижнего края");
                //Достигли нижнего края и загружать нечего
                return (false, -1);
            }

            //Так не должно быть - кончились и ждём загрузки. Может, плохо подгружаю?
            Debug.LogError("Данные для загрузки есть, видимо, ещё загружаются. Если мы тут оказались - надо что-то переделывать");
            return (false, -1);
        }

        private (bool successful, long newMeasuredTimeToFocus) TryScrollToFuture()
        {
            if (displayingPacketIndex < packets.Count - 1)
            {
                SetDisplayingPacketIndexAndTryLoad(displayingPacketIndex + 1);
                return (true, packets[displayingPacketIndex].Time);
            }

            if (packets[^1].Time == lastEntryTime)
            {
                Debug.Log("Достигли верхнего края");
                //Достигли верхнего края и загружать нечего
                return (false, -1);
            }

            //Так не должно быть - кончились и ждём загрузки. Может, плохо подгружаю?
            Debug.LogError("Данные для загрузки есть, видимо, ещё загружаются. Если мы тут оказались - надо что-то переделывать");
            return (false, -1);
        }

        private void LoadPacketsFromStorageOnScrolling(bool forFuture)
        {
            // The edge packet on the loading side; the batch is requested relative to it, and the
            // callback checks it again before merging.
            var borderTime = !forFuture ? packets[0].Time : packets[^1].Time;
            DataRepository.LoadValuesRequestInfo loadInfo;

            // A live measurement has metadata and uses its identifier with the current session; a
            // stored one uses the IDs kept from LoadPacketsFromStorage.
            if (MeasurementMetadata != null)
            {
                loadInfo = new DataRepository.LoadValuesRequestInfo(!forFuture, borderTime, MeasurementMetadata.MeasurementIdentifier, false);
            }
            else
            {
                loadInfo = new DataRepository.LoadValuesRequestInfo(!forFuture, borderTime, loadedMeasurementID, false);
            }
            DataRepository.Instance.GetPacketsWithConditionAsync(
                MeasurementMetadata != null ? DataRepository.Instance.CurrentSessionID : loadedSessionID,
                loadInfo,
                OnLoaded, MAX_PACKET_COUNT - PACKETS_LEFT_FOR_LOADING);
            //Не забыть про минус PACKETS_LEFT_FOR_LOADING, так как загружается до border включительно

            void OnLoaded(List<SensorTimedPacket> loadedPackets)
            {
                OnMissingDataForScrollingLoaded(forFuture, borderTime, loadedPackets);
            }
        }

        private void OnMissingDataForScrollingLoaded(bool forFuture, long borderTimeToKeep, List<SensorTimedPacket> loadedPackets)
        {
            if (!forFuture)
            {
                // If the window's first packet changed while the request was pending, the batch no
                // longer fits and is discarded.
                if (packets[0].Time != borderTimeToKeep)
                {
                    Debug.LogError("something went wrong on loading packets");
                    return;
                }

                Debug.Log("ADDING LOADED PACKETS");
                packets.InsertRange(0, loadedPackets);
                // Prepending shifts the shown packet right by the batch size, then the tail beyond
                // the limit is cut. Example: 50 packets, 35 loaded, index 10: list of 85, index
                // 45, last 35 removed.
                displayingPacketIndex += loadedPackets.Count;

                packets.RemoveRange(Math.Min(MAX_PACKET_COUNT, packets.Count), Math.Max(0, packets.Count - MAX_PACKET_COUNT));
            }
            else
            {
                if (packets[^1].Time != borderTimeToKeep)
                {
                    Debug.LogError("something went wrong on loading packets");
                    return;
                }

                Debug.Log("ADDING LOADED PACKETS");
                //На случай, если данных оказалось меньше чем PACKETS_LEFT_FOR_LOADING - обрезаем нагло уже всё
                packets.AddRange(loadedPackets);
                // Appending and then cutting from the front shifts the index left. Example: 50
                // packets, 35 loaded, index 40: 85 in total, 35 removed from the front, index 5.
                var numToRemove = Math.Max(0, packets.Count - MAX_PACKET_COUNT);
                packets.RemoveRange(0, numToRemove);
                displayingPacketIndex -= numToRemove;
            }
        }

        public void LoadPacketsFromStorage(long minTime, long maxTime, int totalCount, long currentDisplayingTimeRel, string sessionID, string measurementID, Action callback)
        {
            firstEntryTime = minTime;
            lastEntryTime = maxTime;
            loadedSessionID = sessionID;
            loadedMeasurementID = measurementID;
            
            long beginTime;
            long endTime;
            var displayingTimeAbs = currentDisplayingTimeRel + MeasurementStartTime;
            //Если нужно загружать пакеты не с начала и не до конца, то оборачиваем пакеты так, чтобы текущий был по центру
            if (totalCount <= MAX_PACKET_COUNT)
            {
                //Загрузит всё
                beginTime = minTime;
                endTime = maxTime;
            }
            else
            {
                var bordersRange = maxTime - minTime;
                var pointAmountToShow = MAX_PACKET_COUNT;
                // The time span is scaled by the share of packets that fit. Example: range 0–10000
                // with 200 packets gives ratio 0.25, span 2500, 625 before and 1875 after the
                // displayed time.
                var real2SensorRatio = pointAmountToShow / (float)totalCount;

                var timeRangeForCount = Mathf.RoundToInt(bordersRange * real2SensorRatio);

                var timeRangeBeforePart = 0.25f;
                var timeRangeAfterPart = 1 - timeRangeBeforePart;

                var timeRangeBeforeAbs = Mathf.FloorToInt(timeRangeForCount * timeRangeBeforePart);
                var timeRangeAfterAbs = Mathf.FloorToInt(timeRangeForCount * timeRangeAfterPart);

                beginTime = displayingTimeAbs - timeRangeBeforeAbs;
                endTime = displayingTimeAbs + timeRangeAfterAbs;

                // A window starting before minTime is shifted right with its length kept; e.g.
                // displayed time 500 gives −125..2375, moved to 0..2500.
                var overlapStart = minTime - beginTime;
                if (overlapStart > 0)
                {
                    beginTime += overlapStart;
                    endTime += overlapStart;
                }

                // Likewise a window ending after maxTime is shifted left.
                var overlapEnd = endTime - maxTime;
                if (overlapEnd > 0)
                {
                    beginTime -= overlapEnd;
                    endTime -= overlapEnd;
                }
            }

            var loadInfo = new DataRepository.LoadValuesRequestInfo(false, beginTime, measurementID, false, endTime);
            // Asks for at most MAX_PACKET_COUNT packets between beginTime and endTime.
            DataRepository.Instance.GetPacketsWithConditionAsync(sessionID, loadInfo, OnLoaded, MAX_PACKET_COUNT);

            void OnLoaded(List<SensorTimedPacket> loadedPackets)
            {
                OnDataLoaded(loadedPackets, currentDisplayingTimeRel);
                // The caller's callback runs only after the packets and the displayed index are
                // set.
                callback?.Invoke();
            }
        }

        private void OnDataLoaded(List<SensorTimedPacket> loadedPackets, long currentDisplayingTimeRel)
        {
            // Loaded packets go before any already held; the displayed index becomes the last
            // loaded packet not later than the displayed time, or 0 if there is none.
            packets.InsertRange(0, loadedPackets);
            var displayingTimeAbs = currentDisplayingTimeRel + MeasurementStartTime;
            var index = 0;
            for (var i = 1; i < loadedPackets.Count; i++)
            {
                if (loadedPackets[i].Time > displayingTimeAbs)
                {
                    break;
                }
                index = i;
            }

            displayingPacketIndex = index;
        }
    }
}
