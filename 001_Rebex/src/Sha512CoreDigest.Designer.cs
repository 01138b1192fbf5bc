using System;

internal class Sha512CoreDigest : LongDigestBase
{
    private ulong state0;
    private ulong state1;
    private ulong state2;
    private ulong state3;
    private ulong state4;
    private ulong state5;
    private ulong state6;
    private ulong state7;
    private ulong[] schedule;
    private bool isSha512;
    private int hashSize;

    public override int HashSize
    {
        get
        {
            return hashSize;
        }
    }

    protected override int BlockSize
    {
        get
        {
            return 128;
        }
    }

    protected override int LengthFieldSize
    {
        get
        {
            return 16;
        }
    }

    protected override byte[] FinalizeHash()
    {
        byte[] result = new byte[HashSize / 8];
        bdxu(result, 0, state0);
        bdxu(result, 8, state1);
        bdxu(result, 16, state2);
        bdxu(result, 24, state3);
        bdxu(result, 32, state4);
        bdxu(result, 40, state5);
        if (isSha512)
        {
            bdxu(result, 48, state6);
            bdxu(result, 56, state7);
        }
        return result;
    }

    public Sha512CoreDigest(bool isSha512)
    {
        this.isSha512 = isSha512;
        hashSize = (isSha512 ? 512 : 384);
        schedule = new ulong[80];
        Reset();
    }

    private ulong ReadUInt64BigEndian(byte[] buffer, ref int offset)
    {
        return (ulong)buffer[offset++] << 56 | (ulong)buffer[offset++] << 48 | (ulong)buffer[offset++] << 40 | (ulong)buffer[offset++] << 32 | (ulong)buffer[offset++] << 24 | (ulong)buffer[offset++] << 16 | (ulong)buffer[offset++] << 8 | (ulong)buffer[offset++];
    }

    public override void Reset()
    {
        Array.Clear(schedule, 0, schedule.Length);
        if (isSha512)
        {
            state0 = 0x6a09e667f3bcc908;
            state1 = 0xbb67ae8584caa73b;
            state2 = 0x3c6ef372fe94f82b;
            state3 = 0xa54ff53a5f1d36f1;
            state4 = 0x510e527fade682d1;
            state5 = 0x9b05688c2b3e6c1f;
            state6 = 0x1f83d9abfb41bd6b;
            state7 = 0x5be0cd19137e2179;
        }
        else
        {
            state0 = 0xcbbb9d5dc1059ed8;
            state1 = 0x629a292a367cd507;
            state2 = 0x9159015a3070dd17;
            state3 = 0x152fecd8f70e5939;
            state4 = 0x67332667ffc00b31;
            state5 = 0x8eb44a8768581511;
            state6 = 0xdb0c2e0d64f98fa7;
            state7 = 0x47b5481dbefa4fa4;
        }
    }

    protected override void ProcessBlock(byte[] block, int offset)
    {
        for (int i = 0; i < 16; i++)
            schedule[i] = ReadUInt64BigEndian(block, ref offset);
        for (int i = 16; i < 80; i++)
        {
            ulong w2 = schedule[i - 2];
            ulong w15 = schedule[i - 15];
            schedule[i] = ((w2 >> 19 | w2 << 45) ^ (w2 >> 61 | w2 << 3) ^ w2 >> 6) + schedule[i - 7] + ((w15 >> 1 | w15 << 63) ^ (w15 >> 8 | w15 << 56) ^ w15 >> 7) + schedule[i - 16];
        }
        ulong a = state0;
        ulong b = state1;
        ulong c = state2;
        ulong d = state3;
        ulong e = state4;
        ulong f = state5;
        ulong g = state6;
        ulong h = state7;
        int round = 0;
        while (round < 80)
        {
            ulong temp = h + ((e >> 14 | e << 50) ^ (e >> 18 | e << 46) ^ (e >> 41 | e << 23)) + (e & (f ^ g) ^ g) + RoundConstants[round] + schedule[round];
            ulong a1 = temp + ((a >> 28 | a << 36) ^ (a >> 34 | a << 30) ^ (a >> 39 | a << 25)) + (a & (b | c) | b & c);
            ulong e1 = d + temp;
            round = round + 1;
            temp = g + ((e1 >> 14 | e1 << 50) ^ (e1 >> 18 | e1 << 46) ^ (e1 >> 41 | e1 << 23)) + (e1 & (e ^ f) ^ f) + RoundConstants[round] + schedule[round];
            ulong a2 = temp + ((a1 >> 28 | a1 << 36) ^ (a1 >> 34 | a1 << 30) ^ (a1 >> 39 | a1 << 25)) + (a1 & (a | b) | a & b);
            ulong e2 = c + temp;
            round = round + 1;
            temp = f + ((e2 >> 14 | e2 << 50) ^ (e2 >> 18 | e2 << 46) ^ (e2 >> 41 | e2 << 23)) + (e2 & (e1 ^ e) ^ e) + RoundConstants[round] + schedule[round];
            ulong a3 = temp + ((a2 >> 28 | a2 << 36) ^ (a2 >> 34 | a2 << 30) ^ (a2 >> 39 | a2 << 25)) + (a2 & (a1 | a) | a1 & a);
            ulong e3 = b + temp;
            round = round + 1;
            temp = e + ((e3 >> 14 | e3 << 50) ^ (e3 >> 18 | e3 << 46) ^ (e3 >> 41 | e3 << 23)) + (e3 & (e2 ^ e1) ^ e1) + RoundConstants[round] + schedule[round];
            ulong a4 = temp + ((a3 >> 28 | a3 << 36) ^ (a3 >> 34 | a3 << 30) ^ (a3 >> 39 | a3 << 25)) + (a3 & (a2 | a1) | a2 & a1);
            ulong e4 = a + temp;
            round = round + 1;
            temp = e1 + ((e4 >> 14 | e4 << 50) ^ (e4 >> 18 | e4 << 46) ^ (e4 >> 41 | e4 << 23)) + (e4 & (e3 ^ e2) ^ e2) + RoundConstants[round] + schedule[round];
            d = temp + ((a4 >> 28 | a4 << 36) ^ (a4 >> 34 | a4 << 30) ^ (a4 >> 39 | a4 << 25)) + (a4 & (a3 | a2) | a3 & a2);
            h = a1 + temp;
            round = round + 1;
            temp = e2 + ((h >> 14 | h << 50) ^ (h >> 18 | h << 46) ^ (h >> 41 | h << 23)) + (h & (e4 ^ e3) ^ e3) + RoundConstants[round] + schedule[round];
            c = temp + ((d >> 28 | d << 36) ^ (d >> 34 | d << 30) ^ (d >> 39 | d << 25)) + (d & (a4 | a3) | a4 & a3);
            g = a2 + temp;
            round = round + 1;
            temp = e3 + ((g >> 14 | g << 50) ^ (g >> 18 | g << 46) ^ (g >> 41 | g << 23)) + (g & (h ^ e4) ^ e4) + RoundConstants[round] + schedule[round];
            b = temp + ((c >> 28 | c << 36) ^ (c >> 34 | c << 30) ^ (c >> 39 | c << 25)) + (c & (d | a4) | d & a4);
            f = a3 + temp;
            round = round + 1;
            temp = e4 + ((f >> 14 | f << 50) ^ (f >> 18 | f << 46) ^ (f >> 41 | f << 23)) + (f & (g ^ h) ^ h) + RoundConstants[round] + schedule[round];
            a = temp + ((b >> 28 | b << 36) ^ (b >> 34 | b << 30) ^ (b >> 39 | b << 25)) + (b & (c | d) | c & d);
            e = a4 + temp;
            round = round + 1;
        }
        state0 = a + state0;
        state1 = b + state1;
        state2 = c + state2;
        state3 = d + state3;
        state4 = e + state4;
        state5 = f + state5;
        state6 = g + state6;
        state7 = h + state7;
    }

    private static ulong[] RoundConstants = new ulong[] { 4794697086780616226ul, 8158064640168781261ul, 13096744586834688815ul, 16840607885511220156ul, 4131703408338449720ul, 6480981068601479193ul, 10538285296894168987ul, 12329834152419229976ul, 15566598209576043074ul, 1334009975649890238ul, 2608012711638119052ul, 6128411473006802146ul, 8268148722764581231ul, 9286055187155687089ul, 11230858885718282805ul, 13951009754708518548ul, 16472876342353939154ul, 17275323862435702243ul, 1135362057144423861ul, 2597628984639134821ul, 3308224258029322869ul, 5365058923640841347ul, 6679025012923562964ul, 8573033837759648693ul, 10970295158949994411ul, 12119686244451234320ul, 12683024718118986047ul, 13788192230050041572ul, 14330467153632333762ul, 15395433587784984357ul, 489312712824947311ul, 1452737877330783856ul, 2861767655752347644ul, 3322285676063803686ul, 5560940570517711597ul, 5996557281743188959ul, 7280758554555802590ul, 8532644243296465576ul, 9350256976987008742ul, 10552545826968843579ul, 11727347734174303076ul, 12113106623233404929ul, 14000437183269869457ul, 14369950271660146224ul, 15101387698204529176ul, 15463397548674623760ul, 17586052441742319658ul, 1182934255886127544ul, 1847814050463011016ul, 2177327727835720531ul, 2830643537854262169ul, 3796741975233480872ul, 4115178125766777443ul, 5681478168544905931ul, 6601373596472566643ul, 7507060721942968483ul, 8399075790359081724ul, 8693463985226723168ul, 9568029438360202098ul, 10144078919501101548ul, 10430055236837252648ul, 11840083180663258601ul, 13761210420658862357ul, 14299343276471374635ul, 14566680578165727644ul, 15097957966210449927ul, 16922976911328602910ul, 17689382322260857208ul, 500013540394364858ul, 748580250866718886ul, 1242879168328830382ul, 1977374033974150939ul, 2944078676154940804ul, 3659926193048069267ul, 4368137639120453308ul, 4836135668995329356ul, 5532061633213252278ul, 6448918945643986474ul, 6902733635092675308ul, 7801388544844847127ul };
}
