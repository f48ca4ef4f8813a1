/*
 * Pads unsigned numbers to the same digit count by appending zeros. Each number is multiplied by
 * 10 raised to the gap between its decimal length and the length of the largest number, so (7,
 * 123) becomes (700, 123).
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class UintExtension {
	
	public static ( uint, uint ) GetIdenticalDischarges( uint first, uint second ) {
		uint[] padded = GetIdenticalDischarges( new [] {
			first,
			second
		} );
		return (padded[0], padded[1]);
	}
	
	public static uint[] GetIdenticalDischarges( uint[] numbers ) {
		
		// Tuples compare by number and then by index, so ties pick the last index, and an empty
		// array throws here.
		int indexMaxNumber = numbers.Select( ( number, index ) => (number, index) ).Max().index;

		Dictionary<int, uint> map = numbers.Select( ( number, index) => {
				uint length = (uint) number.ToString().Length;
				return new { index, length };
			} )
			.ToDictionary( pair => pair.index, pair => pair.length );

		return map.Select( pair => {
			
			// The largest number has the most digits, so this difference is never negative.
			uint difference = map[indexMaxNumber] - pair.Value;
			
			return difference == 0 ? numbers[pair.Key] : numbers[pair.Key] * (uint) Mathf.Pow( 10, difference );
		} ).ToArray();
	}
}
