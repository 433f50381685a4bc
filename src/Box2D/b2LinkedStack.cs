/*
 * Provides a per-type object pool that keeps every instance ever created in a static array, with
 * indices below _unuseIndex in use and the rest free. It also provides an int stack built on that
 * pool, whose storage comes from b2ArrayPool. Create reuses the next free instance exactly as it
 * was left, FreeAll returns all instances at once, and Free swaps a single instance out of the
 * in-use range.
 */
using System;

namespace Box2D
{
    public abstract class b2ReusedObject<T> where T: b2ReusedObject<T>, new()
    {
        private static T[] _created = new T[4];

        private int index;
        private static int _unuseIndex;
        private static int _count;

        protected b2ReusedObject() { }

        public static T Create()
        {
            if (_unuseIndex < _count)
            {
                return _created[_unuseIndex++];
            }
            
            var instance = new T();
            instance.index = _count;
            if(_count == _created.Length)
            {
                var oldCreated = _created;
                _created = new T[_created.Length*2];
                Array.Copy(oldCreated, _created, _count);
            }
            
            _unuseIndex++;
            _created[_count++] = instance;
            return instance;
        }

        public static void FreeAll()
        {
            _unuseIndex = 0;
        }

        public void Free(bool skipAssert = false)
        {
	        // Swaps with the last in-use entry to keep the in-use range contiguous. With A, B and
	        // C in use, freeing A moves C to slot 0 and A to slot 2, and the next Create returns
	        // A.
	        if (index < _unuseIndex - 1)
	        {
		         var lastInUse = _created[--_unuseIndex];
		         lastInUse.index = index;
		         _created[index] = lastInUse;

		        index = _unuseIndex;
				_created[_unuseIndex] = (T)this;
	        }
	        else
	        {
		        _unuseIndex--;
	        }
        }
    }

    internal class b2IntStack : b2ReusedObject<b2IntStack>
    {
        private int[] _array;
        private int _capacity;
        private int _count;

        public b2IntStack()
        {
            _capacity = 128;
            _array = b2ArrayPool<int>.Create(128, true);
        }

        public int Count
        {
            get { return _count; }
        }

        public void Push(int value)
        {
            // Grows one slot early by doubling: pushing the 128th value (count 127) moves to a
            // 256-entry array and returns the old array to the pool.
            if (_count >= _capacity - 1)
            {
                _capacity *= 2;
                var newArray = b2ArrayPool<int>.Create(_capacity, true);
                Array.Copy(_array, newArray, _array.Length);
                b2ArrayPool<int>.Free(_array);
                _array = newArray;
            }

            _array[_count++] = value;
        }

        public int Pop()
        {
            return _array[--_count];
        }

        public void Reset()
        {
            _count = 0;
        }
    }
}
