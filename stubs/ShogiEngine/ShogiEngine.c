/* Stand-in for the product's native shogi engine (libShogiEngine), which cannot be had here.
 * It plays only a plain game: from the position it is given it generates the legal moves of the side to move,
 * plays a mating move when one exists, else the move that captures most, ties broken by the position.
 * Positions x + (y << 4) (x, y 1..9, y = 1 at the top), kinds 1..15 (promoted = kind + 8), bit 0x80 = the UP side
 * (side 1), hands index 1..7. Only the exports that MLayer calls. */
#include <stdlib.h>
#include <string.h>

typedef struct { short b[256]; unsigned char h[2][8]; int turn; } Pos;
typedef struct { short src, dst, naru, kind, cap; } Mv;
typedef struct { Pos pos; int level, result, has; Mv best; } Engine;

/* Steps and slides seen from the DOWN side (row 1 ahead); the UP side uses them negated. */
static const int steps[16][9] = {
	{0}, {-16}, {0}, {-33, -31}, {-17, -16, -15, 15, 17}, {-17, -16, -15, -1, 1, 16}, {0}, {0},
	{-17, -16, -15, -1, 1, 15, 16, 17}, {-17, -16, -15, -1, 1, 16}, {-17, -16, -15, -1, 1, 16},
	{-17, -16, -15, -1, 1, 16}, {-17, -16, -15, -1, 1, 16}, {0}, {-16, -1, 1, 16}, {-17, -15, 15, 17} };
static const int slides[16][5] = {
	{0}, {0}, {-16}, {0}, {0}, {0}, {-17, -15, 15, 17}, {-16, -1, 1, 16}, {0}, {0}, {0}, {0}, {0}, {0},
	{-17, -15, 15, 17}, {-16, -1, 1, 16} };
static const int value[16] = { 0, 1, 3, 4, 5, 6, 8, 10, 0, 6, 6, 6, 6, 0, 11, 12 };

static int on(int p) { return p >= 0x11 && p <= 0x99 && (p & 15) >= 1 && (p & 15) <= 9; }
static int row(int p, int side) { return side ? 10 - (p >> 4) : p >> 4; }
static int dead(int kind, int r) { return ((kind == 1 || kind == 2) && r == 1) || (kind == 3 && r <= 2); }

static int reach(const short *b, int from, int to)
{
	int k = b[from] & 15, s = (b[from] & 0x80) ? -1 : 1, i, p;
	for (i = 0; steps[k][i]; i++)
		if (from + s * steps[k][i] == to)
			return 1;
	for (i = 0; slides[k][i]; i++)
		for (p = from + s * slides[k][i]; on(p); p += s * slides[k][i]) {
			if (p == to)
				return 1;
			if (b[p])
				break;
		}
	return 0;
}

static int attacked(const short *b, int side)
{
	int p, king = 0;
	for (p = 0x11; p <= 0x99; p++)
		if (b[p] == (8 | side << 7))
			king = p;
	for (p = 0x11; king && p <= 0x99; p++)
		if (on(p) && b[p] && (b[p] & 0x80) != side << 7 && reach(b, p, king))
			return 1;
	return 0;
}

static void play(Pos *q, const Mv *m)
{
	if (q->b[m->dst])
		q->h[q->turn][q->b[m->dst] & 7]++;
	if (m->src == 255)
		q->h[q->turn][m->kind & 7]--;
	else
		q->b[m->src] = 0;
	q->b[m->dst] = m->kind + (m->naru ? 8 : 0);
	q->turn ^= 1;
}

static int gen(const Pos *q, Mv *out, int strict);

/* Adds the move when it leaves no own king in check and, with strict, is no pawn-drop mate. */
static void add(const Pos *q, Mv *out, int *n, int src, int dst, int naru, int kind, int strict)
{
	Mv m = { src, dst, naru, kind, q->b[dst] };
	Pos r = *q;
	play(&r, &m);
	if (attacked(r.b, q->turn))
		return;
	if (strict && src == 255 && (kind & 15) == 1 && attacked(r.b, r.turn) && gen(&r, NULL, 0) == 0)
		return;
	if (out)
		out[*n] = m;
	(*n)++;
}

static int gen(const Pos *q, Mv *out, int strict)
{
	int n = 0, side = q->turn, bit = side << 7, from, to, k, x;
	for (to = 0x11; to <= 0x99; to++) {
		if (!on(to) || (q->b[to] && (q->b[to] & 0x80) == bit))
			continue;
		for (from = 0x11; from <= 0x99; from++) {
			k = q->b[from];
			if (!on(from) || !k || (k & 0x80) != bit || !reach(q->b, from, to))
				continue;
			if (!dead(k & 15, row(to, side)))
				add(q, out, &n, from, to, 0, k, strict);
			if ((k & 15) < 8 && (k & 15) != 5 && (row(from, side) <= 3 || row(to, side) <= 3))
				add(q, out, &n, from, to, 1, k, strict);
		}
		for (k = 1; k < 8 && !q->b[to]; k++) {
			if (!q->h[side][k] || dead(k, row(to, side)))
				continue;
			for (x = 1; k == 1 && x <= 9 && q->b[(to & 15) + (x << 4)] != (1 | bit); x++)
				;
			if (k != 1 || x > 9)
				add(q, out, &n, 255, to, 0, k | bit, strict);
		}
	}
	return n;
}

void *ConstructEngine(void) { return calloc(1, sizeof(Engine)); }

void SetComLevel(Engine *e, int level) { e->level = level; }

void UpdateBoard(Engine *e, short *board, unsigned char *up, unsigned char *down, int counter, int type, int rotated, int turn)
{
	memcpy(e->pos.b, board, sizeof(e->pos.b));
	memcpy(e->pos.h[1], up, 8);
	memcpy(e->pos.h[0], down, 8);
	e->pos.turn = turn;
}

void FindMove(Engine *e, int comPos)
{
	static Mv list[600];
	static int score[600];
	Pos q = e->pos, r;
	unsigned hash = 0;
	int n, i, best = -1, ties = 0;
	q.turn = comPos;
	n = gen(&q, list, 1);
	for (i = 0x11; i <= 0x99; i++)
		hash = hash * 31 + (unsigned short)q.b[i];
	for (i = 0; i < n; i++) {
		r = q;
		play(&r, &list[i]);
		score[i] = value[list[i].cap & 15] + (attacked(r.b, r.turn) && gen(&r, NULL, 1) == 0 ? 1000 : 0);
		if (score[i] > best)
			best = score[i], ties = 0;
		if (score[i] == best)
			ties++;
	}
	e->has = n > 0;
	e->result = 3;
	for (i = 0, ties = n ? (int)(hash % (unsigned)ties) : 0; i < n; i++)
		if (score[i] == best && ties-- == 0) {
			e->best = list[i];
			r = q;
			play(&r, &list[i]);
			e->result = best >= 1000 ? 2 : attacked(r.b, r.turn) ? 1 : 0;
		}
}

int GetMoves(Engine *e, short **move, int **result, int comPos)
{
	short *m = *move;
	m[0] = e->best.src;
	m[1] = e->best.dst;
	m[2] = e->best.naru ? 8 : 0;
	m[3] = e->best.kind;
	m[4] = e->best.cap;
	m[5] = 0;
	(*result)[0] = e->result;
	return e->has;
}

int CheckTsumi(Engine *e) { return gen(&e->pos, NULL, 1) == 0; }
